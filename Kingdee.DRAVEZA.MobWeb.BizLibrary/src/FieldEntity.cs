/*
 * Holds one platform log row with ten text slots, filled in list order by CreatePlatLogEntity. The
 * constructor sets every slot to an empty string, so slots with no line behind them serialize as
 * "" rather than null. For example, a two-line log leaves FField3 to FField10 as "".
 */
namespace Kingdee.DRAVEZA.MobWeb.BizLibrary
{
    using System.Runtime.CompilerServices;

    public class FieldEntity
    {
        public FieldEntity()
        {
            this.FField1 = "";
            this.FField2 = "";
            this.FField3 = "";
            this.FField4 = "";
            this.FField5 = "";
            this.FField6 = "";
            this.FField7 = "";
            this.FField8 = "";
            this.FField9 = "";
            this.FField10 = "";
        }
        public string FField1 { get; set; }

        public string FField10 { get; set; }

        public string FField2 { get; set; }

        public string FField3 { get; set; }

        public string FField4 { get; set; }

        public string FField5 { get; set; }

        public string FField6 { get; set; }

        public string FField7 { get; set; }

        public string FField8 { get; set; }

        public string FField9 { get; set; }
    }
}
