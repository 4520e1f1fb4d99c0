using System;

namespace Landenia
{
    /// <summary>
    /// Holds the player's money. Pay does not refuse: callers check Money first, and a contract
    /// penalty may take the balance below zero.
    /// </summary>
    public class Economy
    {
        public double Money { get; private set; }

        /// <summary>
        /// Raised after every Pay and Receive with the new balance, never for the starting value.
        /// </summary>
        public event Action<double> MoneyChanged;

        public Economy(double startingMoney)
        {
            Money = startingMoney;
        }

        public void Pay(double amount)
        {
            Money -= amount;
            MoneyChanged?.Invoke(Money);
        }

        public void Receive(double amount)
        {
            Money += amount;
            MoneyChanged?.Invoke(Money);
        }
    }
}
