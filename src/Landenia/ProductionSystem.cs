using System.Collections.Generic;

namespace Landenia
{
    /// <summary>
    /// Grows monsters in its cradles and moves each grown monster into storage, where a ready
    /// cradle waits while storage is full. Growing and ready cradles cannot be removed.
    /// </summary>
    public class ProductionSystem
    {
        private readonly Storage _storage;
        private readonly IMonsterUnlockSource _unlockSource;
        private readonly List<Cradle> _cradles = new();

        /// <summary>
        /// With a null unlock source every monster a cradle lists can be grown.
        /// </summary>
        public ProductionSystem(Storage storage, IMonsterUnlockSource unlockSource)
        {
            _storage = storage;
            _unlockSource = unlockSource;
        }

        public bool TryAddCradle(Cradle cradle)
        {
            if (cradle == null || _cradles.Contains(cradle))
                return false;

            _cradles.Add(cradle);
            return true;
        }

        public bool CanRemoveCradle(Cradle cradle)
        {
            return cradle != null && _cradles.Contains(cradle) && !cradle.IsGrowing && !cradle.IsReady;
        }

        public bool TryRemoveCradle(Cradle cradle)
        {
            if (!CanRemoveCradle(cradle))
                return false;

            _cradles.Remove(cradle);
            return true;
        }

        public List<MonsterData> GetGrowableMonsters(Cradle cradle)
        {
            var monsters = new List<MonsterData>();
            if (cradle == null || cradle.Data == null || cradle.Data.PossibleMonsters == null)
                return monsters;

            foreach (MonsterData monster in cradle.Data.PossibleMonsters)
            {
                if (monster == null)
                    continue;

                if (_unlockSource == null || _unlockSource.IsUnlocked(monster))
                    monsters.Add(monster);
            }

            return monsters;
        }

        public bool CanStart(Cradle cradle, MonsterData monster)
        {
            if (cradle == null || monster == null || !_cradles.Contains(cradle))
                return false;

            if (!cradle.IsIdle && !cradle.IsStopped)
                return false;

            return GetGrowableMonsters(cradle).Contains(monster);
        }

        public bool TryStart(Cradle cradle, MonsterData monster)
        {
            if (!CanStart(cradle, monster))
                return false;

            cradle.Start(monster);
            return true;
        }

        public bool CanStop(Cradle cradle)
        {
            return cradle != null && _cradles.Contains(cradle) && cradle.IsGrowing;
        }

        public bool TryStop(Cradle cradle)
        {
            if (!CanStop(cradle))
                return false;

            cradle.Stop();
            return true;
        }

        /// <summary>
        /// A cradle that finishes growing this tick already tries to put its monster into storage.
        /// </summary>
        public void Tick(float deltaTime)
        {
            foreach (Cradle cradle in _cradles)
            {
                if (cradle.IsGrowing)
                    cradle.Grow(deltaTime);

                if (cradle.IsReady && _storage.TryAdd(cradle.SelectedMonster))
                    cradle.Empty();
            }
        }
    }
}
