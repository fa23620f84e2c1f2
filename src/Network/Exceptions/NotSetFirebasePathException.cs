/*
 * Raised when a database read or write has no usable path: the model's FirebasePath has not been
 * set yet, or the write at the path did not go through.
 */
using System;

namespace Network.Exceptions
{
    public class NotSetFirebasePathException : Exception
    {
        public NotSetFirebasePathException() : base("Firebase path is not set")
        {
        }
    }
}
