using System;

namespace ObroMex
{
	/// <summary>
	/// Represents an exception that has taken place in the printer API.
	/// </summary>
	public class GeneralException : Exception
	{
        /// <summary>
        /// Supplies a placeholder message so Message is never left empty here.
        /// </summary>
        public GeneralException() : base("(Exception details not available)")
        {
        }

        public GeneralException(string message): base(message)
        {
        }

		/// <summary>
		/// Keeps the inner exception as the cause.
		/// </summary>
		public GeneralException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
