/*
 * An exception that carries an integer Position along with its message, set once through the
 * constructor.
 */
using System;
namespace Statements.Models
{
    public class InvalidStatementException : Exception
    {
        public InvalidStatementException(string message, int position) : base(message)
        {
            Position = position;
        }

        public int Position { get; set; }
    }
}
