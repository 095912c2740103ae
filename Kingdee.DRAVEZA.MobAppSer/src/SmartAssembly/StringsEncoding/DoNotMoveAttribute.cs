/*
 * Declares an attribute that carries no data and applies only to methods.
 */
using System;

namespace SmartAssembly.StringsEncoding
{
    [AttributeUsage(AttributeTargets.Method)]
    public class DoNotMoveAttribute : Attribute
    {
        public DoNotMoveAttribute()
        {
        }
    }
}
