/*
 * An exception derived from InvalidOperationException with the fixed message "Invalid token".
 */
using System;

namespace System {
    public class InvalidTokenException
        : InvalidOperationException {

        public InvalidTokenException()
            : base("Invalid token") {
        }
    }
}
