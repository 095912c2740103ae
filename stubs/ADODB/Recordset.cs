// Stand-in for the ADODB COM interop assembly (Microsoft ActiveX Data Objects), which is not served here.
// Only the Recordset type that 019 (DBCommonHelper/AcctHelper V2 set list) names; the recordset itself comes
// from the Windows COM object KdSvrmgr.AcctMgr and is copied by OleDbDataAdapter.Fill(DataTable, object).
using System.Runtime.InteropServices;

namespace ADODB
{
    [ComImport]
    [Guid("00000556-0000-0010-8000-00AA006D2EA4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Recordset
    {
    }
}
