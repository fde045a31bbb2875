// Stand-in for the CAD host's command line (Autodesk.AutoCAD.EditorInput): messages go to the console and
// prompts read a line from it. Only the members the libraries call.
using System;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { Cancel = -5002, OK = 5100 }

    public class PromptStringOptions
    {
        public PromptStringOptions(string message) { Message = message; }
        public string Message { get; set; }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string text) { Status = status; StringResult = text; }
        public PromptStatus Status { get; private set; }
        public string StringResult { get; private set; }
    }

    public class Editor
    {
        internal Editor() { }

        public void WriteMessage(string message, params object[] parameter)
        {
            Console.Write(parameter == null || parameter.Length == 0 ? message : string.Format(message, parameter));
        }

        /// <summary>Prompts on the console; the end of input cancels.</summary>
        public PromptResult GetString(PromptStringOptions options)
        {
            Console.Write(options.Message);
            string line = Console.In.ReadLine();
            return line == null ? new PromptResult(PromptStatus.Cancel, null) : new PromptResult(PromptStatus.OK, line);
        }
    }
}
