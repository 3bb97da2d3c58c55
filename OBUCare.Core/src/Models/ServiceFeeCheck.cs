/*
 * These members hold plain numbers (5, 20, 120) next to labels. Reading one as a number needs an
 * int cast.
 */
namespace OBUCare.Core.Models
{
    public enum ServiceFeeCheck
    {        
        [ValueName("5元/每15天")]
        ServiceFeePrice = 5,        
        [ValueName("每15天")]
        ServiceFeeDay = 20,

        [ValueName("无法领取")]
        CanNotReceive = 120

    }
}
