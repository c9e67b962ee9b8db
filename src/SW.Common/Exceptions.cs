using System;
using SW.Common.Helpers;

namespace SW.Common.Exceptions
{
	public class UserAbortedException : Exception
	{
		public UserAbortedException() : base("The operation was cancelled by the user.")
		{
		}

		public UserAbortedException(string message) : base(message)
		{
		}
	}

	// The message is the text of a string key (or the given message itself) formatted with the arguments.
	public class IntegrationException : Exception
	{
		public IntegrationException(string keyOrMessage, params object[] args)
			: base(ResourceHelper.GetResourceString(keyOrMessage, args))
		{
		}

		public IntegrationException(string key, Exception inner, params object[] args)
			: base(ResourceHelper.GetResourceString(key, args), inner)
		{
		}
	}
}
