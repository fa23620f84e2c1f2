/*
 * Raised when stored or outgoing model data fails its IsValidation check or cannot be read at all:
 * the data is corrupt, so retrying the network will not help.
 */
using System;

namespace Network
{
    public class SaveDataValidationException : Exception
    {
        public SaveDataValidationException(string message) : base(message)
        {
        }
    }
}
