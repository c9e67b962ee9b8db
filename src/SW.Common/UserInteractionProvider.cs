/*
 * Sends messages and questions to the console, or, when InteractiveMode is off, only to the log
 * with a preset answer. Each Show method first logs at its own level and echoes to standard output
 * only in interactive mode. The question methods print a prompt listing the letter choices and
 * read one line from standard input through the private Ask helper. When not interactive, the
 * yes/no and yes/no/cancel questions answer Yes, while AskUserAboutError returns whatever answer
 * the caller passes in.
 */
using System;
using SW.Common.Helpers;
using SW.Common.Interfaces;

namespace SW.Common
{
	public enum UserChoice
	{
		Yes,
		No,
		Cancel
	}

	// Talks to the user on the console in interactive mode; otherwise logs and takes each question's default answer.
	public class UserInteractionProvider
	{
		private readonly ILog _logger = SW.Common.Logger.LogManager.GetLogger("UserInteractionProvider");

		public bool InteractiveMode { get; set; }
		public bool CancellationRequested { get; set; }

		public virtual void ShowInfo(string message)
		{
			_logger.Info(message);
			WriteIfInteractive(message);
		}

		public virtual void ShowWarn(string message)
		{
			_logger.Warn(message);
			WriteIfInteractive(message);
		}

		public virtual void ShowError(string message, string logFile)
		{
			_logger.Error(message);
			// Only the console text gets the pointer to the log file; the log itself records the
			// bare message.
			WriteIfInteractive(string.IsNullOrEmpty(logFile) ? message : message + Environment.NewLine + "Details are in the log file " + logFile);
		}

		public virtual bool AskUserYesNo(string message, string yes = null, string no = null)
		{
			if (!InteractiveMode)
			{
				_logger.Info($"AskUserYesNo: {message} -> yes (not interactive)");
				return true;
			}
			var answer = Ask(message, $"y = {yes ?? "Yes"}, n = {no ?? "No"}");
			_logger.Debug($"AskUserYesNo: {message} -> {answer}");
			// Only a reply starting with y or Y counts as yes; an empty line, end of input or any
			// other letter gives false.
			return answer == 'y';
		}

		public virtual UserChoice AskUserYesNoCancel(string message, string yes = null, string no = null, string cancel = null)
		{
			if (!InteractiveMode)
			{
				_logger.Info($"AskUserYesNoCancel: {message} -> Yes (not interactive)");
				return UserChoice.Yes;
			}
			var answer = Ask(message, $"y = {yes ?? "Yes"}, n = {no ?? "No"}, c = {cancel ?? "Cancel"}");
			// y maps to Yes and c to Cancel; everything else, including an empty reply, maps to
			// No, so pressing Enter alone declines rather than cancels.
			var choice = answer == 'y' ? UserChoice.Yes : answer == 'c' ? UserChoice.Cancel : UserChoice.No;
			_logger.Debug($"AskUserYesNoCancel: {message} -> {choice}");
			return choice;
		}

		// Reports an error (a string key or a message, formatted with the details) and asks whether to go on.
		public virtual bool AskUserAboutError(string keyOrMessage, string details, bool answerWhenNotInteractive)
		{
			var message = ResourceHelper.GetResourceString(keyOrMessage, details) ?? "";
			// Details are added on a new line only when the resolved text does not already contain
			// them, so a message already formatted with the details does not repeat them. The null
			// fallback above keeps Contains from failing when the lookup gives null.
			if (!string.IsNullOrEmpty(details) && !message.Contains(details))
			{
				message += Environment.NewLine + details;
			}
			_logger.Warn($"AskUserAboutError: {message}");
			if (!InteractiveMode)
			{
				_logger.Debug($"AskUserAboutError: not interactive -> {answerWhenNotInteractive}");
				return answerWhenNotInteractive;
			}
			var answer = Ask(message + Environment.NewLine + "Continue?", "y = Yes, n = No");
			_logger.Debug($"AskUserAboutError: -> {answer}");
			return answer == 'y';
		}

		private void WriteIfInteractive(string message)
		{
			if (InteractiveMode)
			{
				Console.Out.WriteLine(message);
				Console.Out.Flush();
			}
		}

		// The first letter of the answer, lower case; '\0' for an empty answer or the end of input.
		private static char Ask(string message, string choices)
		{
			Console.Out.WriteLine(message);
			Console.Out.Write($"[{choices}]: ");
			Console.Out.Flush();
			var answer = Console.In.ReadLine()?.Trim();
			return string.IsNullOrEmpty(answer) ? '\0' : char.ToLowerInvariant(answer[0]);
		}
	}
}
