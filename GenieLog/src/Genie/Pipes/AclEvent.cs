/*
 * Creates or opens a named event wait handle, then replaces its access control so the Everyone
 * group has full control over it.
 */
using System.Threading;
using System.Security.AccessControl;

namespace Genie.Pipes
{
	public class AclEvent : EventWaitHandle
	{
		public AclEvent( bool initialState, EventResetMode mode, string name ) : base( initialState, mode, name )
		{
			EventWaitHandleSecurity ewhSec = new EventWaitHandleSecurity( );
			ewhSec.AddAccessRule( new EventWaitHandleAccessRule( "Everyone", EventWaitHandleRights.FullControl, AccessControlType.Allow ) );
			this.SetAccessControl( ewhSec );
		}
	}
}
