/*
 * Tallies what happens during each in-game day and week, and turns the tallies into report objects
 * when the world clock moves to a new day. Money and prestige changes come in as new totals. Each
 * is compared with the last value seen, and the difference goes into two counter sets, one for the
 * day and one for the week. Order deliveries, order failures and the public Notify calls feed the
 * same two sets. Awake finds references and creates the counters. Start binds the events and
 * records the first money and prestige values. On each day change, the day counters become a daily
 * report, and at a week boundary the week counters also become a weekly report; each set is
 * cleared once it has been reported.
 */
#nullable disable
using System.Collections.Generic;
using Landenia;
using UnityEngine;

namespace RAID.Ralvelia
{
    /// <summary>
    /// Счётчики внутри дня и автоматический сбор отчётов при смене суток (день / неделя).
    /// </summary>
    public sealed class GamePeriodReport
    {
        public int WeekNumber { get; }
        public int DayOfWeek { get; }
        public bool IsWeekly { get; }
        public double Income { get; }
        public double Expenses { get; }
        /// <summary>
        /// Money total read when the report was built, not Income minus Expenses.
        /// </summary>
        public double Balance { get; }
        public int OrdersCompleted { get; }
        public int OrdersFailed { get; }
        public int MonstersProduced { get; }
        public int MonstersSold { get; }
        /// <summary>
        /// Net prestige change over the period, so it can be negative; PrestigeBalance is the total
        /// read when the report was built.
        /// </summary>
        public int PrestigeDelta { get; }
        public int PrestigeBalance { get; }

        public GamePeriodReport(
            int weekNumber,
            int dayOfWeek,
            bool isWeekly,
            double income,
            double expenses,
            double balance,
            int ordersCompleted,
            int ordersFailed,
            int monstersProduced,
            int monstersSold,
            int prestigeDelta,
            int prestigeBalance)
        {
            WeekNumber = weekNumber;
            DayOfWeek = dayOfWeek;
            IsWeekly = isWeekly;
            Income = income;
            Expenses = expenses;
            Balance = balance;
            OrdersCompleted = ordersCompleted;
            OrdersFailed = ordersFailed;
            MonstersProduced = monstersProduced;
            MonstersSold = monstersSold;
            PrestigeDelta = prestigeDelta;
            PrestigeBalance = prestigeBalance;
        }

        /// <summary>
        /// For example, week 3, day 2 gives "Неделя 3, День 2" for a daily report. A weekly report
        /// ignores DayOfWeek and gives "Неделя 3".
        /// </summary>
        public string PeriodLabel =>
            IsWeekly
                ? $"Неделя {WeekNumber}"
                : $"Неделя {WeekNumber}, День {DayOfWeek}";

        public string Title =>
            IsWeekly
                ? $"Недельный отчёт — неделя {WeekNumber}"
                : $"Дневной отчёт — неделя {WeekNumber}, день {DayOfWeek}";

        public string ShortLabel =>
            IsWeekly
                ? $"Неделя {WeekNumber}"
                : $"Н{WeekNumber} Д{DayOfWeek}";
    }

    /// <summary>
    /// Starts after GameManager, whose Start makes the Economy and Prestige this binds to.
    /// </summary>
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(80)]
    public sealed class PeriodStatsTracker : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, and cleared in OnDestroy only when it still points at this object, so a
        /// newer tracker that took over is not unset.
        /// </summary>
        public static PeriodStatsTracker Instance { get; private set; }

        /// <summary>
        /// These lists are only appended to, in OnDayChanged, so reports stay in the order they
        /// were built.
        /// </summary>
        public IReadOnlyList<GamePeriodReport> DailyReports => _dailyReports;
        public IReadOnlyList<GamePeriodReport> WeeklyReports => _weeklyReports;

        public event System.Action<GamePeriodReport> DailyReportReady;
        public event System.Action<GamePeriodReport> WeeklyReportReady;
        /// <summary>
        /// Raised after each daily report and again after each weekly one, so it fires twice on a
        /// week boundary.
        /// </summary>
        public event System.Action ArchiveChanged;

        [SerializeField]
        private WorldClock _clock;

        [SerializeField]
        private GameManager _gameManager;

        [SerializeField]
        private BasicOrdersService _basicOrders;

        [SerializeField]
        private SpecialOrdersService _specialOrders;

        [SerializeField]
        private LabResearchToast _toast;

        private readonly List<GamePeriodReport> _dailyReports = new List<GamePeriodReport>();
        private readonly List<GamePeriodReport> _weeklyReports = new List<GamePeriodReport>();

        private Economy _economy;
        private Prestige _prestige;

        /// <summary>
        /// Last money and prestige values seen; every change event is measured against them.
        /// </summary>
        private double _lastMoney;
        private int _lastPrestige;
        /// <summary>
        /// While a flag is false, the next change event only records its value as the starting
        /// point and counts nothing.
        /// </summary>
        private bool _moneySeeded;
        private bool _prestigeSeeded;
        /// <summary>
        /// Stays false until Start runs. OnEnable and OnDayChanged check it.
        /// </summary>
        private bool _started;

        /// <summary>
        /// Both sets get every increment. _day is cleared every day and _week only at a week
        /// boundary, so the week totals include the day that just ended.
        /// </summary>
        private PeriodCounters _day;
        private PeriodCounters _week;

        private sealed class PeriodCounters
        {
            public double Income;
            public double Expenses;
            public int OrdersCompleted;
            public int OrdersFailed;
            public int MonstersProduced;
            public int MonstersSold;
            public int PrestigeDelta;

            public void Reset()
            {
                Income = 0;
                Expenses = 0;
                OrdersCompleted = 0;
                OrdersFailed = 0;
                MonstersProduced = 0;
                MonstersSold = 0;
                PrestigeDelta = 0;
            }

            /// <summary>
            /// The counters hold only changes over the period, so the current money and prestige
            /// totals are passed in by the caller.
            /// </summary>
            public GamePeriodReport ToReport(
                int week,
                int dayOfWeek,
                bool isWeekly,
                double balance,
                int prestigeBalance)
            {
                return new GamePeriodReport(
                    week,
                    dayOfWeek,
                    isWeekly,
                    Income,
                    Expenses,
                    balance,
                    OrdersCompleted,
                    OrdersFailed,
                    MonstersProduced,
                    MonstersSold,
                    PrestigeDelta,
                    prestigeBalance);
            }
        }

        /// <summary>Все дневные отчёты указанной недели.</summary>
        public void CollectDailyReportsForWeek(int weekNumber, List<GamePeriodReport> into)
        {
            // A null list makes this do nothing. Otherwise the list is cleared first, so it ends
            // up holding only this week's daily reports.
            if (into == null)
            {
                return;
            }

            into.Clear();
            for (int i = 0; i < _dailyReports.Count; i++)
            {
                GamePeriodReport r = _dailyReports[i];
                if (r != null && !r.IsWeekly && r.WeekNumber == weekNumber)
                {
                    into.Add(r);
                }
            }
        }

        /// <summary>
        /// Returns the highest week number among the daily reports; for example, weeks 1, 1 and 2
        /// give 2. If there is no report with a week above 0, it uses the clock's week, or 1 when
        /// there is no clock.
        /// </summary>
        public int ResolveLatestDailyWeek()
        {
            int latest = 0;
            for (int i = 0; i < _dailyReports.Count; i++)
            {
                GamePeriodReport r = _dailyReports[i];
                if (r != null && r.WeekNumber > latest)
                {
                    latest = r.WeekNumber;
                }
            }

            if (latest > 0)
            {
                return latest;
            }

            return _clock != null ? _clock.WeekNumber : 1;
        }

        /// <summary>
        /// Matches on week number only, without the IsWeekly check that CollectDailyReportsForWeek
        /// makes.
        /// </summary>
        public bool HasDailyReportsForWeek(int weekNumber)
        {
            for (int i = 0; i < _dailyReports.Count; i++)
            {
                GamePeriodReport r = _dailyReports[i];
                if (r != null && r.WeekNumber == weekNumber)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the largest week above 0 and below fromWeek, or 0 if there is none. For example,
        /// weeks {1, 3, 4} with fromWeek 4 give 3.
        /// </summary>
        public int ResolvePreviousWeekWithDays(int fromWeek)
        {
            int best = 0;
            for (int i = 0; i < _dailyReports.Count; i++)
            {
                int w = _dailyReports[i] != null ? _dailyReports[i].WeekNumber : 0;
                if (w > 0 && w < fromWeek && w > best)
                {
                    best = w;
                }
            }

            return best;
        }

        /// <summary>
        /// int.MaxValue marks that nothing was found yet and becomes 0 on return. For example,
        /// weeks {1, 3, 4} with fromWeek 1 give 3, and with fromWeek 4 give 0.
        /// </summary>
        public int ResolveNextWeekWithDays(int fromWeek)
        {
            int best = int.MaxValue;
            for (int i = 0; i < _dailyReports.Count; i++)
            {
                int w = _dailyReports[i] != null ? _dailyReports[i].WeekNumber : 0;
                if (w > fromWeek && w < best)
                {
                    best = w;
                }
            }

            return best == int.MaxValue ? 0 : best;
        }

        /// <summary>
        /// Finds the first tracker in the scene when no instance is registered and stores it.
        /// Returns null if the scene has none.
        /// </summary>
        public static PeriodStatsTracker Resolve()
        {
            if (Instance != null)
            {
                return Instance;
            }

            Instance = FindFirstObjectByType<PeriodStatsTracker>();
            return Instance;
        }

        /// <summary>
        /// The Notify methods and event handlers use _day and _week, which exist from this point
        /// on.
        /// </summary>
        private void Awake()
        {
            Instance = this;

            if (_clock == null)
            {
                _clock = WorldClock.Resolve();
            }

            if (_gameManager == null)
            {
                _gameManager = FindFirstObjectByType<GameManager>();
            }

            if (_basicOrders == null)
            {
                _basicOrders = FindFirstObjectByType<BasicOrdersService>();
            }

            if (_specialOrders == null)
            {
                _specialOrders = FindFirstObjectByType<SpecialOrdersService>();
            }

            if (_toast == null)
            {
                _toast = FindFirstObjectByType<LabResearchToast>();
            }

            _day = new PeriodCounters();
            _week = new PeriodCounters();
        }

        private void OnDestroy()
        {
            UnbindAll();
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// On first activation OnEnable runs before Start, so _started must be set here for later
        /// re-enables to bind. The order services and toast are looked up again in case they were
        /// not found in Awake.
        /// </summary>
        private void Start()
        {
            _started = true;
            if (_basicOrders == null)
            {
                _basicOrders = FindFirstObjectByType<BasicOrdersService>();
            }
            if (_specialOrders == null)
            {
                _specialOrders = FindFirstObjectByType<SpecialOrdersService>();
            }
            if (_toast == null)
            {
                _toast = FindFirstObjectByType<LabResearchToast>();
            }

            // Binding runs before seeding. Seeding then reads the current money and prestige as
            // the starting point, so the amounts already held are not counted as income.
            BindAll(true);
            SeedEconomyPrestige();
        }

        private void OnEnable()
        {
            if (_started)
            {
                BindAll(true);
            }
        }

        /// <summary>
        /// Events raised while the component is disabled are missed, but _lastMoney and
        /// _lastPrestige keep their old values. The first change after re-enabling therefore counts
        /// everything that changed in between.
        /// </summary>
        private void OnDisable()
        {
            BindAll(false);
        }

        /// <summary>
        /// A count of zero or less is ignored.
        /// </summary>
        public void NotifyMonstersProduced(int count)
        {
            if (count <= 0)
            {
                return;
            }

            _day.MonstersProduced += count;
            _week.MonstersProduced += count;
        }

        /// <summary>
        /// The order counts as completed even when monstersSold is zero or less; only the sold
        /// count is skipped.
        /// </summary>
        public void NotifyOrderCompleted(int monstersSold)
        {
            _day.OrdersCompleted++;
            _week.OrdersCompleted++;

            if (monstersSold > 0)
            {
                _day.MonstersSold += monstersSold;
                _week.MonstersSold += monstersSold;
            }
        }

        public void NotifyOrderFailed()
        {
            _day.OrdersFailed++;
            _week.OrdersFailed++;
        }

        private void BindAll(bool subscribe)
        {
            BindClock(subscribe);
            BindOrders(subscribe);
            BindEconomyPrestige(subscribe);
        }

        private void UnbindAll()
        {
            BindAll(false);
        }

        /// <summary>
        /// Removing the handler before adding it keeps at most one subscription, even though Start
        /// and OnEnable can both bind. Removing a handler that is not subscribed does nothing.
        /// </summary>
        private void BindClock(bool subscribe)
        {
            if (_clock == null)
            {
                _clock = WorldClock.Resolve();
            }

            if (_clock == null)
            {
                return;
            }

            _clock.DayChanged -= OnDayChanged;
            if (subscribe)
            {
                _clock.DayChanged += OnDayChanged;
            }
        }

        /// <summary>
        /// A missing service is skipped, so its orders are not counted.
        /// </summary>
        private void BindOrders(bool subscribe)
        {
            if (_basicOrders != null)
            {
                _basicOrders.OrderDelivered -= OnBasicDelivered;
                if (subscribe)
                {
                    _basicOrders.OrderDelivered += OnBasicDelivered;
                }
            }

            if (_specialOrders != null)
            {
                _specialOrders.OrderDelivered -= OnSpecialDelivered;
                _specialOrders.OrderFailed -= OnSpecialFailed;
                if (subscribe)
                {
                    _specialOrders.OrderDelivered += OnSpecialDelivered;
                    _specialOrders.OrderFailed += OnSpecialFailed;
                }
            }
        }

        /// <summary>
        /// Unsubscribes from the Economy and Prestige cached earlier before reading them again from
        /// GameManager. If those objects were replaced, the old ones no longer feed the counters.
        /// When unsubscribing, this returns early and keeps the cached references.
        /// </summary>
        private void BindEconomyPrestige(bool subscribe)
        {
            if (_gameManager == null)
            {
                _gameManager = FindFirstObjectByType<GameManager>();
            }

            if (_economy != null)
            {
                _economy.MoneyChanged -= OnMoneyChanged;
            }

            if (_prestige != null)
            {
                _prestige.PointsChanged -= OnPrestigeChanged;
            }

            if (!subscribe || _gameManager == null)
            {
                return;
            }

            _economy = _gameManager.Economy;
            _prestige = _gameManager.Prestige;

            if (_economy != null)
            {
                _economy.MoneyChanged += OnMoneyChanged;
            }

            if (_prestige != null)
            {
                _prestige.PointsChanged += OnPrestigeChanged;
            }
        }

        /// <summary>
        /// When Economy or Prestige is missing, its seeded flag stays false, and the first change
        /// event sets the starting point instead.
        /// </summary>
        private void SeedEconomyPrestige()
        {
            if (_gameManager == null)
            {
                _gameManager = FindFirstObjectByType<GameManager>();
            }

            _economy = _gameManager != null ? _gameManager.Economy : null;
            _prestige = _gameManager != null ? _gameManager.Prestige : null;

            if (_economy != null)
            {
                _lastMoney = _economy.Money;
                _moneySeeded = true;
            }

            if (_prestige != null)
            {
                _lastPrestige = _prestige.Points;
                _prestigeSeeded = true;
            }
        }

        /// <summary>
        /// For example, with a last value of 100, a total of 130 adds 30 to Income. A following
        /// total of 90 then adds 40 to Expenses. A change of zero adds nothing.
        /// </summary>
        private void OnMoneyChanged(double money)
        {
            if (!_moneySeeded)
            {
                _lastMoney = money;
                _moneySeeded = true;
                return;
            }

            double delta = money - _lastMoney;
            _lastMoney = money;

            if (delta > 0)
            {
                _day.Income += delta;
                _week.Income += delta;
            }
            else if (delta < 0)
            {
                double spent = -delta;
                _day.Expenses += spent;
                _week.Expenses += spent;
            }
        }

        /// <summary>
        /// Signed differences are added up, so prestige going 10, 15, 12 adds 2 in total.
        /// </summary>
        private void OnPrestigeChanged(int points)
        {
            if (!_prestigeSeeded)
            {
                _lastPrestige = points;
                _prestigeSeeded = true;
                return;
            }

            int delta = points - _lastPrestige;
            _lastPrestige = points;
            _day.PrestigeDelta += delta;
            _week.PrestigeDelta += delta;
        }

        private void OnBasicDelivered(BasicOrderRuntime order)
        {
            // A null order still counts as completed, with zero monsters sold. A negative Required
            // is treated as zero.
            int sold = order != null ? Mathf.Max(0, order.Required) : 0;
            NotifyOrderCompleted(sold);
        }

        private void OnSpecialDelivered(SpecialOrderRuntime order)
        {
            NotifyOrderCompleted(CountSpecialSold(order));
        }

        private void OnSpecialFailed(SpecialOrderRuntime _)
        {
            NotifyOrderFailed();
        }

        /// <summary>
        /// Ignored before Start, so a day change during startup creates no report.
        /// </summary>
        private void OnDayChanged()
        {
            if (!_started || _clock == null)
            {
                return;
            }

            // The week and day filled in here are the ones that just ended; weekBoundary decides
            // whether a weekly report is also built.
            _clock.ResolveCompletedDay(out int completedWeek, out int completedDay, out bool weekBoundary);

            // Uses live totals when they are available, otherwise the last values received from
            // events.
            double balance = _economy != null ? _economy.Money : _lastMoney;
            int prestigeBalance = _prestige != null ? _prestige.Points : _lastPrestige;

            GamePeriodReport dayReport = _day.ToReport(
                completedWeek,
                completedDay,
                false,
                balance,
                prestigeBalance);

            // The report is added before the events are raised, so handlers already find it in
            // DailyReports.
            _dailyReports.Add(dayReport);
            DailyReportReady?.Invoke(dayReport);
            ArchiveChanged?.Invoke();

            if (_toast == null)
            {
                _toast = FindFirstObjectByType<LabResearchToast>();
            }

            _toast?.ShowDailyReportReady();

            // Cleared only after the report is built, and before the week check, so a new day
            // starts from zero either way.
            _day.Reset();

            if (!weekBoundary)
            {
                return;
            }

            // The weekly report carries the week and day of the last completed day and the same
            // balance readings as that day's report.
            GamePeriodReport weekReport = _week.ToReport(
                completedWeek,
                completedDay,
                true,
                balance,
                prestigeBalance);

            _weeklyReports.Add(weekReport);
            WeeklyReportReady?.Invoke(weekReport);
            ArchiveChanged?.Invoke();

            _week.Reset();
        }

        /// <summary>
        /// Sums Required over all positions, skipping null positions and treating negative values
        /// as zero. For example, positions requiring 2, -1 and 3 give 5.
        /// </summary>
        private static int CountSpecialSold(SpecialOrderRuntime order)
        {
            if (order?.Positions == null)
            {
                return 0;
            }

            int total = 0;
            for (int i = 0; i < order.Positions.Count; i++)
            {
                SpecialOrderPosition pos = order.Positions[i];
                if (pos != null)
                {
                    total += Mathf.Max(0, pos.Required);
                }
            }

            return total;
        }
    }
}
