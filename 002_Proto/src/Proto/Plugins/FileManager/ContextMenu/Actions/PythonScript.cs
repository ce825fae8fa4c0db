using Proto.Core;
using Proto.Core.Utilities;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Scripting.Hosting;
using System.IO;

namespace Proto.Plugins.FileManager.ContextMenu.Actions
{
    class PythonScript : IFileAction
    {
        private string scriptPath;
        private string _name;
        private string _extensions;
        private dynamic method;

        public override string Name
        {
            get { return _name; }
        }

        public override string DefaultExtensionsSupported
        {
            get { return _extensions; }
        }

        public PythonScript(string scriptPath)
        {
            this.scriptPath = scriptPath;

            var lines = File.ReadAllLines(scriptPath);
            this._name = GetValue(lines, "name");
            this._extensions = GetValue(lines, "extensions");
        }

        private static string GetValue(string[] lines, string paramName)
        {
            paramName = "#" + paramName + ": ";
            var line = lines.FirstOrDefault(l => l.ToLower().StartsWith(paramName));

            if (line == null)
            {
                throw new System.Exception("Script missing definition -> " + paramName);
            }


            return line.Substring(paramName.Length);
        }

        static ScriptEngine pythonEngine;

        /// <summary>
        /// Called when user requests to execute a verb of an action.
        /// </summary>
        /// <param name="elements"></param>
        public override void Action(IEnumerable<DriveElement> elements)
        {
            // the first time we execute something in python, we need to compile it, so do it as
            // a job
            var source = File.ReadAllText(scriptPath);
            if (method == null)
            {
                var job = new Job("FileManager", "Compiling python script", "", x =>
                {
                    try
                    {
                        if (pythonEngine == null) // create py runtime instance only once
                        {
                            pythonEngine = IronPython.Hosting.Python.CreateEngine();
                        }

                    var scope = pythonEngine.CreateScope();
                        pythonEngine.Execute(source, scope);

                        method = scope.GetVariable("action");
                        x.Name = "Executing";
                        ExecuteMethod(elements);
                    }
                    catch (System.Exception ex)
                    {
                        Engine.Log(ex, true);
                    }
                });

                JobManager.StartNewJob(job);
            }

            // if it's compiled already, then just run the shit
            else
            {
                try
                {
                    ExecuteMethod(elements);
                }
                catch (System.Exception ex)
                {
                    Engine.Log(ex, true);
                }

            }
        }

        /// <summary>
        /// Executes the verb so that it suits Proto's standards. Job should be executing already. Method shouldn't
        /// be null
        /// </summary>
        private void ExecuteMethod(IEnumerable<DriveElement> elements)
        {
            var result = method(elements.Select(d => d.Path).ToArray());
            Engine.Message = result ?? "";
        }
    }
}
