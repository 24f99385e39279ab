// Stand-in for Revit's API (Autodesk.Revit.Attributes): Revit is the host and cannot be had here.
using System;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual
    }

    /// <summary>
    /// Tells the host how a command's transactions are run; Manual leaves them to the command.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
        }
    }
}
