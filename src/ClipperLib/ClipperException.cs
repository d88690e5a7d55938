/*
 * Internal exception for the clipping library, carrying only a message.
 */
using System;

namespace ClipperLib
{

    internal class ClipperException : Exception
    {
        public ClipperException(string description) : base(description) { }
    }

} //end of namespace
