/*
 * Runs JScript rule scripts against document text through one shared evaluator object. The static
 * constructor compiles the embedded JScript package in memory and creates a single instance, and
 * every public method reaches that instance by reflection. A script run by Match reports hits
 * through AddMatch as start,length pairs. A later script run by Fix reads those pairs and queues
 * replacements with FixMatch, and GetFixList returns them. Because the instance and its Matches
 * and Fixes strings are shared, Match must run before the adjust step for the same rule, and all
 * calls share that state.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.JScript;
using Microsoft.CSharp;

namespace PrivoLix.StyleGuard.Core
{
    public class Evaluator
    {
        private static object _evaluator = null;
        private static Type _evaluatorType = null;

        /// <summary>
        /// Inside the script, eval runs the rule text with wordDoc and the helper members in scope.
        /// Match clears Matches, Fixes and MatchIndex first. Adjust keeps Matches, exposes it as
        /// the split array matches, and clears only Fixes. FixMatch URI-encodes the new text, so a
        /// comma in it becomes %2C and cannot break the comma-separated pairs.
        /// </summary>
        private static readonly string _jscriptSource =

                     @"package JalvetiaStyleGuard
        {
           class Evaluator
           {
                public var Matches = '';
                public var Fixes = '';

                public var MatchIndex = -1;
                public var Start = 0;
                public var End = 0;
                public var MatchText = '';


                public function Match(expr : String, wordDoc : String) : String 
                { 
                    Matches = '';
                    Fixes = '';

                    MatchIndex = -1;

                    eval(expr);
                    return Matches;
                }

                public function AddMatch(start, length)
                { 
                    if (Matches != '')
                        Matches += ',';
                    Matches += start + ',' + length;
                }

                public function FixMatch(index, newtext)
                {
                  if (Fixes != '')
                      Fixes += ',';
                   Fixes += index + ',' + encodeURIComponent(newtext);
                }

                public function Adjust(expr: String, wordDoc : String) : String
                {
                    var matches = Matches.split(',');

                    Fixes = '';

                    eval(expr);

                    return Fixes;
                }

                public function FixList() : String
                {
                    return Fixes;
                }
            }
        }";

        //-------------------------------------------------------------
        //
        // Static constructor sets up the evaluator object
        //
        //-------------------------------------------------------------
        static Evaluator()
        {
            JScriptCodeProvider provider = new JScriptCodeProvider();

            CompilerParameters cp = new CompilerParameters();
            cp.GenerateInMemory = true;

            // This runs once, before the first use of any Evaluator member; an exception here
            // makes every later use fail with TypeInitializationException.
            Assembly ea = provider.CompileAssemblyFromSource(cp,
                _jscriptSource).CompiledAssembly;

            _evaluatorType = ea.GetType("JalvetiaStyleGuard.Evaluator");

            // This single instance holds Matches and Fixes for every later call.
            _evaluator = Activator.CreateInstance(_evaluatorType);
        }

        //-------------------------------------------------------------
        //
        // ExecuteMatch: Evals a JScript expr and returns resulting string.
        //
        //-------------------------------------------------------------
        public static object ExecuteMatch(string statement, string document)
        {
            // Script errors arrive wrapped by reflection. They are logged with the statement and
            // the full document text and turned into an empty string, so a failing rule reports no
            // matches.
            try
            {
                return _evaluatorType.InvokeMember("Match",
                    BindingFlags.InvokeMethod, null,
                    _evaluator, new object[] { statement, document }
                    );
            }
            catch(Exception e)
            {
                StyleGuardTrace.Log(StyleGuardTraceType.Error, "Failed in ExecuteMatch " + statement + "for document [" + document + "]", e);
                return String.Empty;
            }
        }


        public static object ExecuteAdjust(string statement, string document)
        {
            // Unlike ExecuteMatch, exceptions from the script are not caught here and reach the
            // caller; the script sees the Matches left by the previous Match call.
            return _evaluatorType.InvokeMember("Adjust",
                BindingFlags.InvokeMethod, null,
                _evaluator, new object[] { statement, document }
                );
        }

        public static object ExecuteGetFixList()
        {
            return _evaluatorType.InvokeMember("FixList",
                BindingFlags.InvokeMethod, null,
                _evaluator, null
                );
        }

        //-------------------------------------------------------------
        //
        // Match: Evals a JScript expr and gets resulting string.
        //
        //-------------------------------------------------------------	
        public static string Match(string statement, string text)
        {
            string res = System.Convert.ToString(ExecuteMatch(statement, text));
            return res;
        }


        /// <summary>
        /// Parses the adjust script's Fixes string into index → replacement pairs. For example,
        /// "0,The%20Bible,2,NASA" gives {0: "The Bible", 2: "NASA"}. A repeated index makes Add
        /// throw, and an odd number of fields sends splits[i + 1] out of range.
        /// </summary>
        public static Dictionary<int, string> Fix(string statement, string doc)
        {
            Dictionary<int, string> matches = new Dictionary<int, string>();
            string res = System.Convert.ToString(ExecuteAdjust(statement, doc));
            if (res.Length > 0)
            {
                string[] splits = res.Split(",".ToCharArray());
                for (int i = 0; i < splits.Length; i += 2)
                {
                    matches.Add(int.Parse(splits[i]), Uri.UnescapeDataString(splits[i + 1]));
                }
            }
            return matches;
        }

        /// <summary>
        /// Uses the same parsing as Fix, but reads the Fixes left by the last Match or Adjust
        /// script without running anything.
        /// </summary>
        public static Dictionary<int, string> GetFixList()
        {
            Dictionary<int, string> matches = new Dictionary<int, string>();
            string res = System.Convert.ToString(ExecuteGetFixList());
            if (res.Length > 0)
            {
                string[] splits = res.Split(",".ToCharArray());
                for (int i = 0; i < splits.Length; i += 2)
                {
                    matches.Add(int.Parse(splits[i]), Uri.UnescapeDataString(splits[i + 1]));
                }
            }
            return matches;
        }
    }
}
