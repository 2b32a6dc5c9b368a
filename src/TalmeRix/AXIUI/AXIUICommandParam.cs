/*
 * Plain data holder for three nullable strings, all null until a caller sets them.
 */
namespace TalmeRix.AXIUI
{
    public class AXIUICommandParam
    {
        public AXIUICommandParam()
        {
        }

        public string? Guid { get; set; }
        public string? CommandParam { get; set; }
        public string? CommandParamOption { get; set; }
    }
}
