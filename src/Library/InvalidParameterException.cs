/*
 * Exception for missing or invalid run settings, thrown during argument parsing and file
 * processing. The message and optional inner exception go straight to Exception.
 */
using System;

namespace Library
{
    public class InvalidParameterException : Exception
    {
        public InvalidParameterException(string Message, Exception InnerException) : base(Message, InnerException) { }

        public InvalidParameterException(string Message) : base(Message) { }
    }
}
