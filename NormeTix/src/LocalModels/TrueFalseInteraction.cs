/*
 * Wraps a callback that is invoked with a true or false result.
 */
using System;

namespace NormeTix.LocalModels
{
    public class TrueFalseInteraction
    {
        public Action<bool> Callback { get; set; }
    }
}
