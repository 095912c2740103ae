/*
 * Lets COM clients open the main form modally through one method, passing three late-bound values
 * that are converted to strings for the form's constructor. Any failure is rethrown as a plain
 * Exception whose message is the original exception's full text, so callers get the stack trace
 * but not the original type.
 */
namespace Kingdee.Draveza.UI.InterfaceCom {
    using System;
    using System.Windows.Forms;
    using Kingdee.Draveza.EncryptAndDecrypt.UI;
    using Microsoft.VisualBasic;
    using Microsoft.VisualBasic.CompilerServices;
    /// <summary>
    /// These GUIDs must match the three constants below, and ClassInterfaceType.None leaves
    /// _UIService as the only interface COM sees.
    /// </summary>
    [ComClass("e1a63685-95f6-4027-be61-634517274cc7", "612a98d4-8b68-4c73-84e1-44431defc8cc", "452c7218-a00f-4450-b273-e9de5f56f893"), 
     System.Runtime.InteropServices.Guid("e1a63685-95f6-4027-be61-634517274cc7"), 
     System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class UIService : UIService._UIService {
        
        public const string ClassId = "e1a63685-95f6-4027-be61-634517274cc7";
        
        public const string InterfaceId = "612a98d4-8b68-4c73-84e1-44431defc8cc";
        
        public const string EventsId = "452c7218-a00f-4450-b273-e9de5f56f893";
        
        // Methods
        public UIService() {
            
        }
        
        public void ShowMainForm(object sPropsString, object sKisVersion, object tag) {
            try {
                Form frmMain = new FrmMain(Conversions.ToString(sPropsString), Conversions.ToString(sKisVersion), Conversions.ToString(tag));
                // ShowDialog blocks the COM caller until the user closes the form.
                frmMain.ShowDialog();
            }
            catch (Exception exception1) {
                Exception ex = exception1;
                throw new Exception(ex.ToString());
            }
            finally {
            }
        }
        
        #region COM GUIDs
        [System.Runtime.InteropServices.Guid("612a98d4-8b68-4c73-84e1-44431defc8cc")]
        [System.Runtime.InteropServices.ComVisible(true)]
        public interface _UIService {
            /// <summary>
            /// DispId 1 fixes the dispatch ID that late-bound callers use to invoke ShowMainForm.
            /// </summary>
            [System.Runtime.InteropServices.DispId(1)]
            void ShowMainForm(object sPropsString, object sKisVersion, object tag);
        }
        #endregion
    }
}
