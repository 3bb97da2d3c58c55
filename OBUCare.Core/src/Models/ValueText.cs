/*
 * Pairs a Value string with a Text string; nothing here constrains either one.
 */
namespace OBUCare.Core.Models
{
    public class ValueText
    {
        public string Value { get; set; }
        public string Text { get; set; }
    }
}
