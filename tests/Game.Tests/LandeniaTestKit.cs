/*
 * Shared test support. The Engine collection makes every test that touches the engine run one at a
 * time. Kit writes private serialized fields by reflection to build ScriptableObject data assets
 * the way the inspector would. Two small classes implement the capacity and unlock interfaces.
 * Field lookup walks up the base types, so a private field declared on a base class can be set
 * through a derived instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Landenia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Tests that touch engine objects run one at a time.</summary>
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection
    {
    }

    /// <summary>Builds data assets and sets serialized fields the way the inspector would.</summary>
    internal static class Kit
    {
        /// <summary>
        /// Returns the target so a builder can set its last field and return in one call.
        /// </summary>
        public static T Set<T>(T target, string field, object value)
        {
            Field(target, field).SetValue(target, value);
            return target;
        }

        /// <summary>
        /// The cast throws if the field holds an incompatible type.
        /// </summary>
        public static T Get<T>(object target, string field) => (T)Field(target, field).GetValue(target);

        /// <summary>Wakes a new T whose named fields hold destroyed objects, as a reloaded scene leaves them, and runs its Start.</summary>
        public static T WakeWithDestroyed<T>(params string[] fields) where T : MonoBehaviour
        {
            // The GameObject starts inactive, so the component does not wake until its fields are
            // set.
            var go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            T component = go.AddComponent<T>();
            var destroyed = new GameObject("Destroyed");
            destroyed.SetActive(false);
            foreach (string field in fields)
                Set(component, field, destroyed.AddComponent(Field(component, field).FieldType));
            UnityEngine.Object.Destroy(destroyed);
            // The first frame completes the destruction. Activating the object then wakes the
            // component, and the second frame runs its Start.
            EngineHost.RunFrame();
            go.SetActive(true);
            EngineHost.RunFrame();
            return component;
        }

        private static FieldInfo Field(object target, string field)
        {
            // GetField does not return private fields declared on base types, so the loop climbs
            // the hierarchy and throws only when no type declares the field.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info != null) return info;
            }

            throw new ArgumentException($"{target.GetType().Name} has no field {field}");
        }

        public static MonsterData Monster(string name, double growthDuration, double ingredientsCost)
        {
            var monster = ScriptableObject.CreateInstance<MonsterData>();
            Set(monster, "_displayName", name);
            Set(monster, "_growthDuration", growthDuration);
            return Set(monster, "_ingredientsCost", ingredientsCost);
        }

        public static CradleData CradleData(params MonsterData[] monsters)
        {
            return Set(ScriptableObject.CreateInstance<CradleData>(), "_possibleMonsters", monsters);
        }

        public static ClientData ClientData(double cooldown, int maxOffers, params MonsterData[] monsters)
        {
            var data = ScriptableObject.CreateInstance<ClientData>();
            Set(data, "_offerCooldownSeconds", cooldown);
            Set(data, "_maxActiveOffers", maxOffers);
            return Set(data, "_possibleMonsters", monsters);
        }

        /// <summary>
        /// Rules come after an optional bool, so RoomData(100) gives a room whose type allows
        /// placing items and whose rule array is empty.
        /// </summary>
        public static RoomData RoomData(double repairPrice, bool canPlaceItems = true, params RoomItemData[] rules)
        {
            var type = Set(ScriptableObject.CreateInstance<RoomTypeData>(), "_canPlaceItems", canPlaceItems);
            var data = ScriptableObject.CreateInstance<RoomData>();
            Set(data, "_roomTypeData", type);
            Set(data, "_repairPrice", repairPrice);
            return Set(data, "_roomItemData", rules);
        }

        public static RoomItemData Rule(PlaceableData item, int? maximum = null)
        {
            var rule = Set(new RoomItemData(), "_placeableData", item);
            Set(rule, "_hasMaximumCount", maximum.HasValue);
            // With no maximum given, the flag is false and the count is 0.
            return Set(rule, "_maximumCount", maximum ?? 0);
        }

        public static PlaceableData Placeable(string name, int storageCapacity = 0)
        {
            var data = Set(ScriptableObject.CreateInstance<PlaceableData>(), "_displayName", name);
            // A capacity of zero or less returns the placeable with no effects set.
            if (storageCapacity <= 0)
                return data;

            var effect = Set(ScriptableObject.CreateInstance<StorageCapacityEffectData>(), "_capacity", storageCapacity);
            return Set(data, "_effects", new PlaceableEffectData[] { effect });
        }
    }

    internal class FixedCapacity : IStorageCapacitySource
    {
        public FixedCapacity(int capacity) => Capacity = capacity;
        /// <summary>
        /// The setter lets a test change the capacity while Storage is already using it.
        /// </summary>
        public int Capacity { get; set; }
    }

    internal class UnlockSet : IMonsterUnlockSource
    {
        private readonly HashSet<MonsterData> _unlocked;
        /// <summary>
        /// The HashSet drops duplicates, and GetUnlocked hands back that same set.
        /// </summary>
        public UnlockSet(params MonsterData[] unlocked) => _unlocked = new HashSet<MonsterData>(unlocked);
        public bool IsUnlocked(MonsterData monster) => _unlocked.Contains(monster);
        public IEnumerable<MonsterData> GetUnlocked() => _unlocked;
    }
}
