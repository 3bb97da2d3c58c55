/*
 * Handling choice, stored as 1 for repair and 2 for replacement.
 */
namespace OBUCare.Core.Models
{
    public enum DisposeType
    {
        [ValueName("维修")]
        Repair = 1,

        [ValueName("更换")]
        Replace = 2
    }
}
