/*
 * Embedded interop delegate for the mshtml context-menu event that returns a bool; TypeIdentifier
 * supplies its type-equivalence identity.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
	[TypeIdentifier("3050f1c5-98b5-11cf-bb82-00aa00bdce0b", "mshtml.HTMLDocumentEvents_oncontextmenuEventHandler")]
	public delegate bool HTMLDocumentEvents_oncontextmenuEventHandler();
}
