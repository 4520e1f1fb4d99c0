/*
 * Turns a GamePeriodReport into multi-line display text: a period header, then money totals, order
 * and monster counts, and a prestige change signed by FormatSigned.
 */
namespace RAID.Ralvelia {

    using System.Text;

    /// <summary>
    /// Форматирует текст отчёта для отображения в UI.
    /// </summary>
    public static class ReportTextFormatter {
        /// <summary>
        /// Форматирует отчёт в многострочный текст.
        /// </summary>
        public static string FormatBody(GamePeriodReport report) {
            // A null report yields an empty string instead of throwing.
            if (report == null) {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder(256);

            // Weekly reports show only the week; others also show the day.
            if (report.IsWeekly) {
                sb.AppendLine($"Неделя {report.WeekNumber}");
            } else {
                sb.AppendLine($"Неделя {report.WeekNumber}, день {report.DayOfWeek}");
            }

            // F0 prints no decimal places.
            sb.AppendLine($"Доход: {report.Income:F0}");
            sb.AppendLine($"Расход: {report.Expenses:F0}");
            sb.AppendLine($"Баланс: {report.Balance:F0}");
            sb.AppendLine($"Заказы выполнено: {report.OrdersCompleted}");
            sb.AppendLine($"Заказы провалено/просрочено: {report.OrdersFailed}");
            sb.AppendLine($"Произведено монстров: {report.MonstersProduced}");
            sb.AppendLine($"Продано монстров: {report.MonstersSold}");
            // Append rather than AppendLine, so the text has no trailing newline.
            sb.Append("Изменение ОП: " + ReportTextFormatter.FormatSigned(report.PrestigeDelta));

            return sb.ToString();
        }

        /// <summary>
        /// Форматирует число с явным знаком.
        /// </summary>
        public static string FormatSigned(int value) {
            // Only positives get an explicit plus; for example 5 gives "+5", -3 gives "-3", 0
            // gives "0".
            if (value > 0) {
                return $"+{value}";
            }

            return value.ToString();
        }
    }
}
