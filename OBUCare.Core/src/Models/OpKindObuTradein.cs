/*
 * Operation kind codes for tag trade-in and key upgrade. The numbers are sparse (175 to 196), so
 * casting an arbitrary int can give an undefined value.
 */
namespace OBUCare.Core.Models
{
    public enum OpKindObuTradein
    {
        [ValueName("标签以旧换新_标签正常")]
        标签以旧换新_标签正常 = 175,

        [ValueName("标签以旧换新_标签损坏")]
        标签以旧换新_标签损坏 = 178,

        [ValueName("标签以旧换新发行")]
        标签以旧换新发行 = 187,

        [ValueName("标签以旧换翻新发行")]
        标签以旧换翻新发行 = 188,

        [ValueName("标签以旧换翻新更换")]
        标签以旧换翻新更换 = 189,

        [ValueName("标签以旧换翻新更换_标签损坏")]
        标签以旧换翻新更换_标签损坏 = 190,

        [ValueName("标签密钥升级")]
        标签密钥升级 = 196
    }
}
