#region References

using System;
using System.Security.Principal;
using System.Security.Permissions;

#endregion References

namespace JalvaLor.Lib
{
	/// <summary>
	/// Impersonates a user to overcome trust issues
	/// </summary>
	public class Impersonation : IDisposable
	{
		#region Exported Methods

		/// <summary>
		/// StartImpersonate Method
		/// </summary>
		/// <param name="userName"></param>
		/// <param name="password"></param>
		/// <param name="domain"></param>
		/// <returns></returns>
		public bool StartImpersonate(string userName, string password, string domain)
		{
			// Logs on with LOGON32_LOGON_NEW_CREDENTIALS, so the given credentials are only used
			// for outgoing network access; local access stays as the current user.
			_userHandle = IntPtr.Zero;

			bool loggedIn = NativeMethods.LogonUser(
										userName,
										domain,
										password,
										NativeMethods.LOGON32_LOGON_NEW_CREDENTIALS,
										NativeMethods.LOGON32_PROVIDER_DEFAULT,
										out _userHandle
										);

			// A failed logon returns false and does not throw, so callers must check the result.
			if (loggedIn == false)
			{
				return false;
			}

			try
			{
				_impersonationContext = WindowsIdentity.Impersonate(_userHandle);
			}
			catch (System.UnauthorizedAccessException uaex)
			{
				throw new LibException(uaex.Message, uaex);
			}
			catch (System.Security.SecurityException sex)
			{
				throw new LibException(sex.Message, sex);
			}

			return true;
		}

		/// <summary>
		/// StopImpersonate Method
		/// </summary>
		/// <returns></returns>
		public bool StopImpersonate()
		{
			Dispose();
			return true;
		}

		#endregion Exported Methods

		#region IDisposable Members

		/// <summary>
		/// To deallocate the locked resources.
		/// </summary>
		[SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
		public void Dispose()
		{
			// The token handle is closed before the context is undone. Both fields are cleared, so
			// calling Dispose again does nothing.
			if (_userHandle != IntPtr.Zero)
			{
				NativeMethods.CloseHandle(_userHandle);
				_userHandle = IntPtr.Zero;
			}

			if (_impersonationContext != null)
			{
				// Revert to self.
				_impersonationContext.Undo();
				_impersonationContext.Dispose();
				_impersonationContext = null;
			}

			// The finalizer is suppressed after the first Dispose, so it only runs for an object
			// that was never disposed.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Destructor for Impersonation
		/// </summary>
		~Impersonation()
		{
			// The finalizer only acts if a token handle is still open.
			if (_userHandle != IntPtr.Zero)
			{
				StopImpersonate();
			}
		}

		#endregion

		#region Class Members

		private IntPtr _userHandle;
		private WindowsImpersonationContext _impersonationContext;

		#endregion Class Members

	}//End of class

}//End of namespace JalvaLor.Lib
