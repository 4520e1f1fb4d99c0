using UnityEngine;

namespace Landenia
{
    /// <summary>
    /// An employee role that a room's staffing rules refer to by asset reference.
    /// </summary>
    [CreateAssetMenu(fileName = "EmployeeRoleData", menuName = "EviLab/Data/Employee role")]
    public class EmployeeRoleData : ScriptableObject
    {
    }
}
