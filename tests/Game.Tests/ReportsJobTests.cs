/*
 * Checks the daily and weekly reports: the tracker that records income, expenses and prestige per
 * game day and week, the archive panel that lists and pages through them, and the text formatter.
 * It also checks the hub that leaves only one large panel open. Scene tests shorten the clock with
 * FastClock so that days end within seconds, then read either the screen or the tracker's report
 * lists.
 */
using System.Collections.Generic;
using Landenia;
using RAID.Ralvelia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class ReportsJobTests
    {
        private static T Find<T>() where T : Object => Object.FindFirstObjectByType<T>();

        /// <summary>Game days of 10 s (the first ends 7.5 s after the 06:00 start) and weeks of the given days.</summary>
        private static void FastClock(int daysPerWeek)
        {
            Kit.Set(Find<WorldClock>(), "_realSecondsPerGameDay", 10f);
            Kit.Set(Find<WorldClock>(), "_daysPerWeek", daysPerWeek);
        }

        [Fact]
        public void Player_ReadsTheDailyAndWeeklyReports_OnePanelAtATime_ThenQuits()
        {
            Play.Start();
            FastClock(2);
            // 8 s passes the end of day 1, which comes at 7.5 s.
            string screen = Play.Do("wait 8");
            Assert.Contains("\"Дневной отчёт готов.\"", screen);

            screen = Play.Do("press ReportsOpenButton");
            Assert.Contains("\"Н1 Д1\" [button DayReportButton]", screen);
            // Nothing happened on day 1, so every figure is 0 and the balance is the starting 500.
            Assert.Contains("\"Дневной отчёт — неделя 1, день 1\"\n  \"Неделя 1, день 1 / Доход: 0 / Расход: 0 / Баланс: 500 / "
                + "Заказы выполнено: 0 / Заказы провалено/просрочено: 0 / Произведено монстров: 0 / Продано монстров: 0 / Изменение ОП: 0\"", screen);

            // Opening the basic orders panel closes the reports panel.
            screen = Play.Do("press BasicOrdersOpenButton");
            Assert.DoesNotContain("ДНИ НЕДЕЛИ", screen);
            Assert.Contains("Склад №7", screen);
            // The first press reopens the reports panel and closes the basic one; the second press
            // closes the reports panel, and the basic panel stays closed.
            screen = Play.Do("press ReportsOpenButton", "press ReportsOpenButton");
            Assert.DoesNotContain("ДНИ НЕДЕЛИ", screen);
            Assert.DoesNotContain("Склад №7", screen);

            // By 18 s day 2 has ended too, which closes week 1 when a week is two days long and
            // adds its report.
            screen = Play.Do("wait 10");
            Assert.Contains("\"Неделя 1\" [button WeekReportButton]", screen);
            Assert.Contains("\"Недельный отчёт — неделя 1\"", screen);

            Assert.False(EngineHost.QuitRequested);
            Play.Do("press QuitButton");
            Assert.True(EngineHost.QuitRequested);
        }

        [Fact]
        public void Tracker_SplitsMoneyChangesFromTheStartingBalance_AndResetsPerDayAndWeek()
        {
            Play.Start();
            FastClock(2);
            PeriodStatsTracker tracker = PeriodStatsTracker.Resolve();
            Economy economy = Find<GameManager>().Economy;
            Prestige prestige = Find<GameManager>().Prestige;

            // Day 1: 500 − 80 + 30 = 450, and prestige 3 − 1 = 2.
            economy.Pay(80);
            economy.Receive(30);
            prestige.Gain(3);
            prestige.Lose(1);
            Play.Do("wait 8");
            // Day 2: 450 + 20 = 470.
            economy.Receive(20);
            Play.Do("wait 10");
            // The payment of 5 falls on day 3, which is the first day of week 2.
            economy.Pay(5);
            Play.Do("wait 10");

            IReadOnlyList<GamePeriodReport> days = tracker.DailyReports;
            Assert.Equal((30d, 80d, 450d, 2), (days[0].Income, days[0].Expenses, days[0].Balance, days[0].PrestigeDelta));
            Assert.Equal((20d, 0d, 470d, 0), (days[1].Income, days[1].Expenses, days[1].Balance, days[1].PrestigeDelta));
            Assert.Equal((2, 1, 0d, 5d), (days[2].WeekNumber, days[2].DayOfWeek, days[2].Income, days[2].Expenses));
            GamePeriodReport week = Assert.Single(tracker.WeeklyReports);
            // Week 1 sums both of its days: income 30 + 20 = 50, expenses 80 and prestige 2.
            Assert.Equal((1, 50d, 80d, 2), (week.WeekNumber, week.Income, week.Expenses, week.PrestigeDelta));
        }

        [Fact]
        public void Archive_StepsBetweenWeeksThatHaveDailyReports()
        {
            Play.Start();
            PeriodStatsTracker tracker = PeriodStatsTracker.Resolve();
            // Reports go straight into the tracker's private list, giving weeks 1, 3 and 4 daily
            // reports and leaving week 2 without any.
            var reports = Kit.Get<List<GamePeriodReport>>(tracker, "_dailyReports");
            foreach ((int week, int day) in new[] { (1, 1), (1, 2), (3, 1), (4, 1) })
                reports.Add(new GamePeriodReport(week, day, false, 0, 0, 0, 0, 0, 0, 0, 0, 0));

            // Stepping back from 4 gives 3, and stepping back from 3 skips the empty week 2 to
            // reach 1. From 1 nothing is found and 0 is returned.
            Assert.Equal((4, 3, 1, 0), (tracker.ResolveLatestDailyWeek(), tracker.ResolvePreviousWeekWithDays(4),
                tracker.ResolvePreviousWeekWithDays(3), tracker.ResolvePreviousWeekWithDays(1)));
            Assert.Equal((3, 0), (tracker.ResolveNextWeekWithDays(1), tracker.ResolveNextWeekWithDays(4)));

            // The panel opens on the latest week, 4, and two presses go back to 3 and then to 1,
            // where the back button is disabled.
            string screen = Play.Do("press ReportsOpenButton", "press PrevWeekButton", "press PrevWeekButton");
            Assert.Contains("\"<\" [button PrevWeekButton, disabled]\n  \">\" [button NextWeekButton]\n  \"Неделя 1\"", screen);
            Assert.Contains("\"Н1 Д1\" [button DayReportButton]\n  \"Н1 Д2\" [button DayReportButton]\n  \"НЕДЕЛЬНЫЕ", screen);
            screen = Play.Do("press NextWeekButton");
            Assert.Contains("\"Неделя 3\"", screen);
        }

        [Fact]
        public void Formatter_SignsOnlyAPositivePrestigeChange()
        {
            // Passing true as the third argument gives a weekly body, headed by the week alone.
            string Body(int prestige) =>
                ReportTextFormatter.FormatBody(new GamePeriodReport(2, 7, true, 1234.6, 0, 0, 0, 0, 0, 0, prestige, 0));

            Assert.EndsWith("\nИзменение ОП: +5", Body(5));
            Assert.EndsWith("\nИзменение ОП: -3", Body(-3));
            // Income of 1234.6 shows rounded to 1235; a zero change is checked only through the
            // start of the text.
            Assert.StartsWith("Неделя 2\nДоход: 1235\n", Body(0));
        }

        [Fact]
        public void Hub_ClosesEveryBigPanelButTheOneOpened()
        {
            Play.Start();
            var hub = Find<UiExclusiveHub>();
            var lab = Find<LabSelectionController>();
            GameObject labCanvas = Kit.Get<GameObject>(lab, "_canvasLab");
            GameObject cradle = Kit.Get<GameObject>(Find<CradleMenuView>(), "_cradlePanel");
            GameObject special = Kit.Get<RectTransform>(Find<SpecialOrdersPanel>(), "_root").gameObject;
            GameObject basic = Kit.Get<RectTransform>(Find<BasicOrdersPanel>(), "_root").gameObject;
            GameObject build = Kit.Get<GameObject>(Find<BuildCatalogPanel>(), "_catalogRoot");
            GameObject reports = Kit.Get<RectTransform>(Find<ReportsArchivePanel>(), "_root").gameObject;
            var panels = new Dictionary<UiExclusiveKind, GameObject>
            {
                [UiExclusiveKind.Lab] = labCanvas, [UiExclusiveKind.Cradle] = cradle, [UiExclusiveKind.SpecialOrders] = special,
                [UiExclusiveKind.BasicOrders] = basic, [UiExclusiveKind.Build] = build, [UiExclusiveKind.Reports] = reports,
            };

            // Each pass reopens the lab and every panel first, so the hub has all of the other
            // panels to close.
            foreach (UiExclusiveKind keep in panels.Keys)
            {
                lab.Open();
                foreach (GameObject panel in panels.Values)
                    panel.SetActive(true);

                hub.NotifyOpening(keep);

                foreach (KeyValuePair<UiExclusiveKind, GameObject> panel in panels)
                    Assert.True(panel.Value.activeSelf == (panel.Key == keep), $"{panel.Key} with {keep} opened");
            }
        }
    }
}
