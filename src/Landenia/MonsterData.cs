/*
 * Editor-created asset describing one monster: its display name, growth duration and ingredients
 * cost. CradleMenuView divides a cradle's progress by GrowthDuration to fill its progress slider.
 */
using UnityEngine;

namespace Landenia
{
    [CreateAssetMenu(fileName = "MonsterData", menuName = "EviLab/Data/Monster")]
    public class MonsterData : ScriptableObject
    {
        [SerializeField] private string _displayName;
        [SerializeField] private double _growthDuration;
        [SerializeField] private double _ingredientsCost;
        
        public string DisplayName => _displayName;
        public double GrowthDuration => _growthDuration;
        public double IngredientsCost => _ingredientsCost;
    }
}
