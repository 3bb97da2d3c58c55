/*
 * Builds the text of a brace-delimited object literal, as used in an element's class value, that
 * pairs validation rules such as required, digits, number, dateISO, range and maxlength with their
 * message texts. Each public method fills one fixed template through string.Format, and all of
 * them share getRequiredstring for the required flag. Limit messages are built first and then
 * inserted into the template.
 */
using System.Web.Mvc;

namespace OBUCare.Web.Infrastructure
{
    public static class OBUValidationHelper
    {
        /// <summary>
        /// Message texts are inserted inside single quotes; rangeMsg and maxlengthMsg are templates
        /// that are filled with the limits before insertion.
        /// </summary>
        private const string requiredMsg = "*";
        private const string digitsMsg = "只能为整数";
        private const string numberMsg = "只能为数字";
        private const string dateMsg = "日期格式不正确";
        private const string rangeMsg = "只能介于 {0} 和 {1} 之间";
        private const string maxlengthMsg = "输入长度最多是{0}的字符串";

        public static string GetValidationCssClass(bool required)
        {
            return GetValidationCssClass("", required);
        }

        public static string GetValidationCssClass(string fieldName, bool required)
        {
            // '{' and '}' are passed as arguments {0} and {1}, so the template needs no escaped
            // braces. With required true the result is {required:true,messages:{required:'*'}}.
            var validationString =string.Format("{0}required:{2},messages:{0}required:'{3}'{1}{1}", '{', '}', getRequiredstring(required), requiredMsg);
            
            return validationString;
        }

        public static string GetValidationDigitsCssClass(string fieldName,bool required)
        {
            var validationString = string.Format("{0}required:{2},digits:true,messages:{0}required:'{3}',digits:'{4}'{1}{1}", '{', '}', getRequiredstring(required), requiredMsg, digitsMsg);
            return validationString;
        }

        public static string GetValidationDigitsCssClass(string fieldName, bool required,int min,int max)
        {
            // For min 1 and max 10, rangeMsg yields its text with 1 and 10 substituted, and the
            // rules read range:[1,10].
            var rangeMessage = string.Format(rangeMsg, min, max);
            var validationString = string.Format("{0}required:{2},digits:true,range:[{3},{4}],messages:{0}required:'{5}',digits:'{6}',range:'{7}'{1}{1}", '{', '}', getRequiredstring(required),min,max, requiredMsg, digitsMsg,rangeMessage);
            return validationString;
        }

        public static string GetValidationNumberCssClass(string fieldName, bool required)
        {
            var validationString = string.Format("{0}required:{2},number:true,messages:{0}required:'{3}',number:'{4}'{1}{1}", '{', '}', getRequiredstring(required), requiredMsg, numberMsg);
            return validationString;
        }

        public static string GetValidationNumberCssClass(string fieldName, bool required,double min,double max)
        {
            var rangeMessage = string.Format(rangeMsg, min, max);
            var validationString = string.Format("{0}required:{2},number:true,range:[{3},{4}],messages:{0}required:'{5}',number:'{6}',range:'{7}'{1}{1}", '{', '}', getRequiredstring(required),min,max, requiredMsg, numberMsg, rangeMessage);
            return validationString;
        }

        public static string GetValidationDateCssClass(string fieldName, bool required)
        {
            var validationString = string.Format("{0}required:{2},dateISO:true,messages:{0}required:'{3}',dateISO:'{4}'{1}{1}", '{', '}', getRequiredstring(required), requiredMsg, dateMsg);
            return validationString;
        }

        public static string GetValidationStringCssClass(string fieldName, bool required,int maxlength)
        {
            // The same maxlength value appears both as the rule value and inside the message.
            var maxlengthMessage = string.Format(maxlengthMsg, maxlength);
            var validationString = string.Format("{0}required:{2},maxlength:{3},messages:{0}required:'{4}',maxlength:'{5}'{1}{1}", '{', '}', getRequiredstring(required), maxlength, requiredMsg, maxlengthMessage);
            return validationString;
        }

        /// <summary>
        /// Returns lowercase literals because bool.ToString would give "True" or "False", which are
        /// not object-literal booleans.
        /// </summary>
        private static string getRequiredstring(this bool required)
        {
            var requiredStr = required ? "true" : "false";

            return requiredStr;
        }


    }
}
