/*
 * Reports which monsters are unlocked, either per monster or as a list.
 */
using System.Collections.Generic;

namespace Landenia
{
    public interface IMonsterUnlockSource
    {
        bool IsUnlocked(MonsterData monster);
        IEnumerable<MonsterData> GetUnlocked();
    }
}
