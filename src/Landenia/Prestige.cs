using System;

namespace Landenia
{
    /// <summary>
    /// Holds the prestige points (ОП). Lose is not clamped, so losing what was gained always
    /// returns to the same value.
    /// </summary>
    public class Prestige
    {
        public int Points { get; private set; }

        /// <summary>
        /// Raised after every Gain and Lose with the new total, never for the starting value.
        /// </summary>
        public event Action<int> PointsChanged;

        public Prestige(int startingPoints)
        {
            Points = startingPoints;
        }

        public void Gain(int points)
        {
            Points += points;
            PointsChanged?.Invoke(Points);
        }

        public void Lose(int points)
        {
            Points -= points;
            PointsChanged?.Invoke(Points);
        }
    }
}
