using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

// The commands print through TaskDialog and SubcategoriesManage writes into the working folder:
// tests that read either must not overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ALBETRA.Tests
{
    /// <summary>
    /// Plays Revit's part for a test: runs a command on a model, or one of its steps.
    /// </summary>
    internal static class Host
    {
        /// <summary>
        /// Runs the command as Revit does, in the given working folder if any, and returns what its
        /// TaskDialogs printed.
        /// </summary>
        public static string Run(IExternalCommand command, Document document, string folder = null)
        {
            string message = "";
            TextWriter console = Console.Out;
            string before = Environment.CurrentDirectory;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            Environment.CurrentDirectory = folder ?? before;
            try
            {
                Result result = command.Execute(new ExternalCommandData(new UIApplication(new UIDocument(document))), ref message, new ElementSet());
                Assert.Equal(Result.Succeeded, result);
            }
            finally
            {
                Console.SetOut(console);
                Environment.CurrentDirectory = before;
            }
            return output.ToString();
        }

        /// <summary>
        /// Calls a step of a command, private ones too; out arguments come back in args.
        /// </summary>
        public static T Call<T>(object command, string step, params object[] args)
        {
            MethodInfo method = command.GetType().GetMethod(step, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                return (T)method.Invoke(command, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
