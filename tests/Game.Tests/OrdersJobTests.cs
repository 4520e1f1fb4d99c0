/*
 * Exercises the basic and special order systems of the running game scene, and the order state
 * classes on their own. Scene tests call Play.Start or StartWith first. They then drive input
 * through Play.Do and read the described screen, or call the services through the Game, Warehouse
 * and Basic lookups. Basic orders reserve warehouse stock order by order, and special orders pay
 * money and prestige and fail on expiry. The last three tests build SpecialOrderRuntime and
 * SpecialOrderCatalogState by hand with the Def and Eligible helpers, without starting a scene.
 */
using System.Collections.Generic;
using System.Linq;
using Landenia;
using RAID.Ralvelia;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The "Engine" collection puts every engine test class into one xUnit collection, so xUnit
    /// runs them one after another rather than in parallel.
    /// </summary>
    [Collection("Engine")]
    public class OrdersJobTests
    {
        /// <summary>Starts the scene again until the special orders that opened are the ones named (the pick is random).</summary>
        internal static SpecialOrdersService StartWith(params string[] defIds)
        {
            // Seeds count up from 1 with no upper limit, and the loop returns only once every
            // named id is active.
            for (int seed = 1; ; seed++)
            {
                // The seed is set before Play.Start so that the random pick made while the scene
                // starts follows from it, and a test sees the same orders on every run.
                UnityEngine.Random.InitState(seed);
                Play.Start();
                var service = Object.FindFirstObjectByType<SpecialOrdersService>();
                // Each requested id must match the DefId of some active order; other orders may be
                // open alongside them. With no ids, All is true and the first seed returns.
                if (defIds.All(id => service.ActiveOrders.Any(o => o.DefId == id)))
                    return service;
            }
        }

        /// <summary>
        /// These are looked up on every use, so they return the objects of the scene that
        /// Play.Start loaded last.
        /// </summary>
        private static GameManager Game => Object.FindFirstObjectByType<GameManager>();
        private static LabMonsterWarehouse Warehouse => Object.FindFirstObjectByType<LabMonsterWarehouse>();
        private static BasicOrdersService Basic => Object.FindFirstObjectByType<BasicOrdersService>();

        [Fact]
        public void Player_DeliversABasicAndASpecialOrderFromTheirPanels()
        {
            SpecialOrdersService special = StartWith("night-watch-1", "experimental-pets");
            // The first active basic order asks for zombies; its Monster is kept so the warehouse
            // can be stocked with it.
            MonsterData zombie = Basic.ActiveOrders[0].Monster;

            string screen = Play.Do("press BasicOrdersOpenButton");
            // At the start the first basic order already holds 3 of its 5 zombies, so its deliver
            // button is disabled, and the second zombie order has nothing reserved.
            Assert.Contains("\"Склад №7 / ТРЕБУЕТСЯ: 5 × Зомби / 3 / 5 — В РАБОТЕ · награда 120\"\n  \"ОТГРУЗИТЬ\" [button DeliverButton, disabled]", screen);
            Assert.Contains("Полевой тест / ТРЕБУЕТСЯ: 2 × Зомби / 0 / 2 — ЖДЁТ СКЛАД", screen);

            // Three more zombies fill the first order to 5 of 5, and the sixth zombie goes on to
            // the second order, which shows 1 of 2 once the first order is delivered.
            Warehouse.AddStock(zombie, 3);
            screen = Play.Do("wait 0.1");
            Assert.Contains("5 / 5 — ГОТОВ — ПОДТВЕРДИ · награда 120\"\n  \"ОТГРУЗИТЬ\" [button DeliverButton]\n", screen);
            screen = Play.Do("press DeliverButton");
            Assert.DoesNotContain("Склад №7", screen);
            Assert.Contains("Полевой тест / ТРЕБУЕТСЯ: 2 × Зомби / 1 / 2 — В РАБОТЕ", screen);
            // 500 at the start plus the reward of 120 gives 620.
            Assert.Contains("\"ДЕНЬГИ\"\n  \"620\"", screen);

            // Opening the special panel closes the basic one, so the second basic order's text is
            // gone from the screen.
            screen = Play.Do("press SpecialOrdersOpenButton");
            Assert.DoesNotContain("Полевой тест", screen);
            Assert.Contains("\"Бургомистр — ИССЛЕДОВАТЕЛЬСКИЙ ЗАКАЗ / Первый отряд ночной стражи. / ТРЕБУЕТСЯ: 2 МОНСТРА / • Скелет  2 / 2 / Награда: 150 · ОП +2\"\n  \"ДО КОНЦА 3 ДНЯ\"", screen);
            Assert.Contains("Графиня Мортен — ЭКСПЕРИМЕНТАЛЬНЫЙ ЗАКАЗ / Любой вид на ваш выбор. / ТРЕБУЕТСЯ: 1 МОНСТР / • ?  ? / 1", screen);

            // Button 2 picks the skeleton for the experimental order, which then needs 1 skeleton,
            // already reserved, and shows a reward of 250.
            screen = Play.Do("press PickMonsterButton 2");
            Assert.Contains("• Скелет  1 / 1 / Награда: 250", screen);

            // Deliver buttons are numbered from 1 in ActiveOrders order, so the zero-based index
            // is shifted by one.
            int mayor = special.ActiveOrders.ToList().FindIndex(o => o.DefId == "night-watch-1") + 1;
            screen = Play.Do($"press DeliverButton {mayor}");
            // 620 plus the mayor's 150 gives 770, and prestige rises by 2.
            Assert.Contains("\"ДЕНЬГИ\"\n  \"770\"\n  \"ПОНТЫ\"\n  \"2\"", screen);
            Assert.DoesNotContain("Первый отряд", screen);
        }

        [Fact]
        public void BasicOrders_ReserveTopDown_ShrinkWithStock_AndRefuseIncompleteDelivery()
        {
            Play.Start();
            IReadOnlyList<BasicOrderRuntime> orders = Basic.ActiveOrders;
            MonsterData zombie = orders[0].Monster;

            // Order 0 holds only the initial 3 of its 5 zombies, so delivery is refused, and
            // neither the order count nor the 500 money changes.
            Assert.False(Basic.TryDeliver(orders[0]));
            Assert.Equal(3, Basic.ActiveCount);
            Assert.Equal(500d, Game.Economy.Money);

            Warehouse.AddStock(zombie, 3);
            // The stock of 3 + 3 = 6 is reserved in list order: order 0 takes its full 5, and the
            // one left over goes to order 2.
            Assert.Equal((5, 1), (orders[0].Reserved, orders[2].Reserved));
            Assert.True(Warehouse.TryConsume(zombie, 4));
            // Consuming 4 leaves 2, and the reservations are recomputed from the top: order 0
            // keeps both and order 2 drops to 0.
            Assert.Equal((2, 0), (orders[0].Reserved, orders[2].Reserved));
        }

        [Fact]
        public void BasicOrders_EmptyQueueIsReseededAfterItsDelay()
        {
            Play.Start();
            // Each pass tops up exactly the shortfall of the first order and delivers it, until
            // the queue is empty.
            while (Basic.ActiveCount > 0)
            {
                BasicOrderRuntime order = Basic.ActiveOrders[0];
                Warehouse.AddStock(order.Monster, order.Required - order.Reserved);
                Assert.True(Basic.TryDeliver(order));
            }
            // The three rewards add 360 to the starting 500.
            Assert.Equal(860d, Game.Economy.Money);

            // After 9.5 s the queue is still empty, and after 10.5 s it holds 3 orders again, so
            // the reseed delay lies between these times.
            Play.Do("wait 9.5");
            Assert.Equal(0, Basic.ActiveCount);
            Play.Do("wait 1");
            Assert.Equal(3, Basic.ActiveCount);
        }

        [Fact]
        public void SpecialOrders_DeliverPaysMoneyAndPrestige_ExpiryFailsWithThePenalty()
        {
            SpecialOrdersService service = StartWith("night-watch-1");
            SpecialOrderRuntime mayor = service.ActiveOrders.Single(o => o.DefId == "night-watch-1");
            // Single throws unless exactly one order other than the mayor's is active.
            SpecialOrderRuntime other = service.ActiveOrders.Single(o => o != mayor);
            MonsterData skeleton = mayor.Positions[0].Monster;
            var delivered = new List<SpecialOrderRuntime>();
            var failed = new List<SpecialOrderRuntime>();
            // The handlers record delivered and failed orders in the order the events fire.
            service.OrderDelivered += delivered.Add;
            service.OrderFailed += failed.Add;
            // The report toast, read before the freed slot's arrival toast replaces it in the same frame.
            Text toast = Kit.Get<Text>(Object.FindFirstObjectByType<LabResearchToast>(), "_label");
            string failReport = null;
            // The ??= keeps only the toast text seen by the first Changed event after a failure;
            // later events leave it as it is.
            service.Changed += () => failReport ??= failed.Count > 0 ? toast.text : null;

            // TryDeliver refuses the other order and accepts the mayor's.
            Assert.False(service.TryDeliver(other));
            Assert.True(service.TryDeliver(mayor));
            Assert.Equal("Партия принята. Хорошая работа.", toast.text);
            // Money is 500 + 150 = 650 and prestige is 2, and one skeleton stays in the warehouse
            // after the order's skeletons are consumed.
            Assert.Equal((650d, 2, 1), (Game.Economy.Money, Game.Prestige.Points, Warehouse.GetStock(skeleton)));
            Assert.Equal(new[] { mayor }, delivered);

            // Game days of 10 s: the order that opened with the scene runs out three days later, first.
            Kit.Set(Object.FindFirstObjectByType<WorldClock>(), "_realSecondsPerGameDay", 10f);
            // 30.5 s spans three 10-second game days.
            Play.Do("wait 30.5");
            Assert.Same(other, failed[0]);
            // Each failure costs 5 of the 2 prestige earned above, so one failure leaves −3.
            Assert.Equal(2 - 5 * failed.Count, Game.Prestige.Points);
            Assert.Equal("Срок сорван. Контакт разочарован.", failReport);
        }

        [Fact]
        public void SpecialOrder_DayWordsCountdownAndExperimentalPick()
        {
            // A fraction of a day shows as 1 and a hair over 2 stays 2. The day word follows the
            // number, so 21 takes the same form as 1, and 0 takes the form of 5 and up.
            Assert.Equal("ДО КОНЦА 1 ДЕНЬ", SpecialOrderRuntime.FormatRemaining(0.2f));
            Assert.Equal("ДО КОНЦА 2 ДНЯ", SpecialOrderRuntime.FormatRemaining(2.00001f));
            Assert.Equal("ДО КОНЦА 21 ДЕНЬ", SpecialOrderRuntime.FormatRemaining(21f));
            Assert.Equal("ДО КОНЦА 0 ДНЕЙ", SpecialOrderRuntime.FormatRemaining(0f));

            // A hand-built experimental order with 3 days left and one position whose monster has
            // not been chosen yet.
            var order = new SpecialOrderRuntime("x", null, SpecialOrderType.Experimental, "", 10d, 3,
                new List<SpecialOrderPosition> { SpecialOrderPosition.CreateUnresolved() });
            // 43200 game seconds are half a day, so 3 − 0.5 = 2.5, and the negative tick leaves
            // the time unchanged.
            order.TickGameSeconds(43200f);
            order.TickGameSeconds(-1000f);
            Assert.Equal(2.5f, order.RemainingDays);
            Assert.False(order.IsExpired);

            Assert.True(order.NeedsMonsterPick);
            // A reservation on a position whose monster has not been chosen does not complete the
            // order.
            order.Positions[0].SetReserved(1);
            Assert.False(order.IsFullyComplete);
            var zombie = Kit.Monster("Зомби", 10d, 5d);
            // The first pick resolves the position. A second pick is refused, the zombie stays,
            // and the progress restarts at 0 of 1.
            Assert.True(order.TryResolveExperimental(zombie, null));
            Assert.False(order.TryResolveExperimental(Kit.Monster("Скелет", 10d, 5d), null));
            Assert.Equal((zombie, "Зомби", "0 / 1"), (order.Positions[0].Monster, order.Positions[0].DisplayLabel, order.Positions[0].ProgressText));
            order.Positions[0].SetReserved(1);
            Assert.True(order.IsFullyComplete);

            // Ticking past the end holds RemainingDays at 0 rather than letting it go negative,
            // and marks the order expired.
            order.TickGameSeconds(3 * SpecialOrderRuntime.SecondsPerDay);
            Assert.Equal(0f, order.RemainingDays);
            Assert.True(order.IsExpired);
        }
        /// <summary>
        /// Every chain def shares the chain id "c", and a chainStep above 0 marks a def as part of
        /// that chain.
        /// </summary>
        private static SpecialOrderDef Def(string id, string customer, int pool = 1, int chainStep = 0) =>
            new SpecialOrderDef { Id = id, CustomerId = customer, Pool = pool, IsChain = chainStep > 0, ChainId = "c", ChainStep = chainStep };

        /// <summary>
        /// IsEligible receives an empty list, the given active customers, the prestige and the day.
        /// </summary>
        private static bool Eligible(SpecialOrderCatalogState state, string id, int prestige = 0, int day = 1, params string[] activeCustomers) =>
            state.IsEligible(state.Find(id), new List<string>(), activeCustomers, prestige, day);

        [Fact]
        public void CatalogState_EligibilityByPoolCustomerCooldownAndChain()
        {
            var state = new SpecialOrderCatalogState();
            state.SetCustomers(new[]
            {
                new SpecialOrderCustomerDef { Id = "a", MinDaysBetweenOrders = 2 },
                new SpecialOrderCustomerDef { Id = "vip", RequiredPrestige = 10 },
                new SpecialOrderCustomerDef { Id = "chain" },
            });
            state.SetDefs(new[] { Def("a1", "a"), Def("a2", "a", pool: 2), Def("v", "vip"), Def("s1", "chain", chainStep: 1), Def("s2", "chain", chainStep: 2) });
            // Only pool 1 is open, so a2 in pool 2 starts out ineligible.
            state.SetOpenPools(new[] { 1 });

            Assert.True(Eligible(state, "a1"));
            // An active customer "A" blocks customer "a", so the customer match ignores case.
            Assert.False(Eligible(state, "a1", activeCustomers: "A"));
            Assert.False(Eligible(state, "a2"));
            Assert.True(state.UnlockPool(2));
            Assert.True(Eligible(state, "a2"));

            // The customer spawned on day 5 and needs 2 days between orders: day 6 is only 1 day
            // later and is refused, while day 7 is 2 days later and is allowed.
            state.MarkCustomerSpawned("a", 5);
            Assert.False(Eligible(state, "a1", day: 6));
            Assert.True(Eligible(state, "a1", day: 7));

            // The vip customer needs prestige 10, so 9 is refused.
            Assert.False(Eligible(state, "v", prestige: 9));
            Assert.True(Eligible(state, "v", prestige: 10));

            // Step 2 opens only after step 1 succeeds, and a step that succeeded is not offered
            // again. A failure of step 1 closes step 2 again.
            Assert.False(Eligible(state, "s2"));
            state.NotifySucceeded("s1");
            Assert.False(Eligible(state, "s1"));
            Assert.True(Eligible(state, "s2"));
            state.NotifyFailed("s1");
            Assert.False(Eligible(state, "s2"));
        }

        [Fact]
        public void CatalogState_PicksByCustomerWeightAndSlotsFollowPrestigeTiers()
        {
            var state = new SpecialOrderCatalogState();
            state.SetCustomers(new[] { new SpecialOrderCustomerDef { Id = "heavy", SpawnWeight = 3 }, new SpecialOrderCustomerDef { Id = "light" } });
            state.SetDefs(new[] { Def("h", "heavy"), Def("l", "light") });
            state.SetOpenPools(new[] { 1 });
            List<SpecialOrderDef> eligible = state.CollectEligible(null, null, 0, 1);
            // heavy weighs 3 and light keeps its default weight. The range of 2800 to 3200 around
            // 3000 out of 4000 picks fits a 3 to 1 split.
            int heavy = Enumerable.Range(0, 4000).Count(_ => state.PickWeighted(eligible).Id == "h");
            Assert.InRange(heavy, 2800, 3200);
            // An empty candidate list yields null instead of a def.
            Assert.Null(state.PickWeighted(new List<SpecialOrderDef>()));

            // With no tiers set, the second argument is returned as the slot count.
            Assert.Equal(2, state.ResolveSlotCount(100, 2));
            state.SetSlotTiers(new[]
            {
                new SpecialOrderSlotTier { RequiredPrestige = 60, SlotCount = 4 },
                new SpecialOrderSlotTier { RequiredPrestige = 10, SlotCount = 2 },
                new SpecialOrderSlotTier { RequiredPrestige = 25, SlotCount = 3 },
            });
            // The tiers are given out of order but applied by prestige. 5 is below every tier and
            // gets the fallback of 1; 10 and 24 reach the tier at 10 (2 slots); 25 reaches 3 slots
            // and 100 reaches 4.
            Assert.Equal(new[] { 1, 2, 2, 3, 4 }, new[] { 5, 10, 24, 25, 100 }.Select(p => state.ResolveSlotCount(p, 1)));
        }
    }
}
