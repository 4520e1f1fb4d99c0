/*
 * Plays one client contract from offer to delivery through the host scene. It waits for the first
 * offer and reads that offer's card off the described screen. It accepts the offer and removes
 * every stored copy of the requested monster, so delivery stays disabled. It then grows one copy
 * in the cradle and delivers it. The live GameManager's ContractSystem and Storage are read beside
 * the screen text, so each step checks both the model and the panel.
 */
using Landenia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Client contracts: offer cards, accepting, delivering from storage.</summary>
    [Collection("Engine")]
    public class ContractJobTests
    {
        [Fact]
        public void Player_AcceptsAnOffer_GrowsItsMonster_AndDelivers()
        {
            Play.Start();
            // The market client's first offer comes after its 8-second cooldown.
            string screen = Play.Do("wait 8.1");
            var manager = Object.FindFirstObjectByType<GameManager>();
            // This is the only offer at this point. Its own fields build the expected card text,
            // so the test holds whichever monster, reward and time the client rolled.
            Contract contract = manager.ContractSystem.Offers[0];
            Assert.Contains($"\"ПРЕДЛОЖЕНИЯ\"\n  \"Рыночный торговец\"\n  \"{contract.Monster.DisplayName}\"\n  " +
                $"\"+{contract.Reward:F0}\"\n  \"-{contract.Penalty:F0}\"\n  \"{contract.RemainingTime:F0} сек\"", screen);

            // The market client asks for a zombie or a skeleton (20 or 30 seconds to grow, both in stock).
            Play.Do("press AcceptButton");
            // Accepting moves the same Contract instance out of Offers and into ActiveContracts.
            Assert.Same(contract, Assert.Single(manager.ContractSystem.ActiveContracts));
            Assert.DoesNotContain(contract, manager.ContractSystem.Offers);

            // TryRemove is repeated until it refuses, leaving no copy of the requested monster.
            // held is the count that remains; growing adds one copy and delivering takes it out
            // again, so storage ends back at held.
            while (manager.Storage.TryRemove(contract.Monster)) { }
            int held = manager.Storage.Count;
            // The short wait lets the panels redraw after storage was changed outside the
            // commands.
            screen = Play.Do("wait 0.1");
            Assert.Contains($"\"КОНТРАКТЫ\"\n  \"Рыночный торговец\"\n  \"{contract.Monster.DisplayName}\"\n  \"+{contract.Reward:F0}\"", screen);
            Assert.Contains("\"Сдать\" [button DeliverContractButton, disabled]", screen);

            // The dropdown lists the zombie first, so any other requested monster is the second
            // entry.
            int option = contract.Monster.DisplayName == "Зомби" ? 0 : 1;
            // The click opens the cradle panel. The wait runs half a second past GrowthDuration so
            // the finished monster has reached storage.
            screen = Play.Do("mouse 1185 560", "click left", $"choose MonsterDropdown {option}", "press GrowButton",
                $"wait {contract.Monster.GrowthDuration + 0.5}");
            Assert.Contains("\"Сдать\" [button DeliverContractButton]", screen);

            screen = Play.Do("press DeliverContractButton", "wait 0.1");
            Assert.Equal(ContractState.Delivered, contract.State);
            // 500 is the money the scene starts with.
            Assert.Contains($"\"ДЕНЬГИ\"\n  \"{500 + contract.Reward:F0}\"", screen);
            Assert.Contains($"\"СКЛАД\"\n  \"{held}/10\"", screen);
            // A delivered contract leaves the panel, so no deliver button is drawn at all.
            Assert.DoesNotContain("DeliverContractButton", screen);
        }
    }
}
