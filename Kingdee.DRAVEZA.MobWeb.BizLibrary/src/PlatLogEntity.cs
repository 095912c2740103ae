/*
 * Describes one platform log submission: product, registration, version, server and client codes,
 * a task code, an account name and the list of FieldEntity rows. It is serialized to JSON and
 * encrypted before posting. The constructor creates an empty FDataList so rows can be added right
 * away.
 */
namespace Kingdee.DRAVEZA.MobWeb.BizLibrary
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public class PlatLogEntity
    {
        public PlatLogEntity()
        {
            this.FDataList = new List<FieldEntity>();
        }

        public string FAccountName { get; set; }

        public string FClientSoftCode { get; set; }

        public string FProductID { get; set; }

        public List<FieldEntity> FDataList { get; set; }

        public string FProductRegNO { get; set; }

        public string FProductVer { get; set; }

        public string FServerSoftCode { get; set; }

        public string FTaskCode { get; set; }
    }
}
