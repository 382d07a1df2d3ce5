// Stand-in for Microsoft.JScript's JScriptCodeProvider, which Mono lacks: it translates the JScript.NET class
// the Core compiles to JavaScript and hands it on to the Jint package.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using Jint;
using Jint.Native;

namespace Microsoft.JScript
{
    // Compiles JScript.NET classes by translating them to JavaScript run by Jint: each class becomes a
    // closure (vars + functions, so eval() inside a method sees them unqualified), wrapped by an emitted
    // .NET type whose methods forward (object args, object result) to the closure of their instance.
    public class JScriptCodeProvider : CodeDomProvider
    {
        /// <summary>
        /// In this stub CreateGenerator throws NotSupportedException; the .NET Framework
        /// JScriptCodeProvider returns a working code generator.
        /// </summary>
        [Obsolete] public override ICodeGenerator CreateGenerator() => throw new NotSupportedException();
        /// <summary>
        /// CreateCompiler also throws here, whereas the .NET Framework provider returns a working
        /// compiler.
        /// </summary>
        [Obsolete] public override ICodeCompiler CreateCompiler() => throw new NotSupportedException();

        public override CompilerResults CompileAssemblyFromSource(CompilerParameters options, params string[] sources)
        {
            var r = new CompilerResults(null);
            try { r.CompiledAssembly = Compile(string.Join("\n", sources)); }
            catch (Exception e) { r.Errors.Add(new CompilerError("", 0, 0, "JS1002", e.Message)); r.NativeCompilerReturnValue = 1; }
            return r;
        }

        static Assembly Compile(string src)
        {
            var engine = new Engine();
            var ab = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("JScript" + Guid.NewGuid().ToString("N")), AssemblyBuilderAccess.Run);
            var mb = ab.DefineDynamicModule("JScript");
            var packages = Regex.Matches(src, @"\bpackage\s+([\w.]+)\s*\{").Cast<Match>().Select(p => (p, end: Close(src, p.Index + p.Length))).ToList();
            foreach (Match c in Regex.Matches(src, @"\bclass\s+(\w+)[^{]*\{"))
            {
                int start = c.Index + c.Length, end = Close(src, start);
                string body = src.Substring(start, end - start);
                body = Regex.Replace(body, @"\b(?:(?:public|private|protected|internal|static)\s+)+(?=(?:var|const|function)\b)", "");
                body = Regex.Replace(body, @"\b(var|const)\s+(\w+)\s*:\s*[\w.\[\]]+", "$1 $2");
                body = Regex.Replace(body, @"(\bfunction\b[^(]*\()([^)]*)\)\s*(?::\s*[\w.\[\]]+)?",
                    m => m.Groups[1].Value + Regex.Replace(m.Groups[2].Value, @"\s*:\s*[\w.\[\]]+", "") + ")");
                // top-level functions of the class body (skipping nested ones)
                var funcs = new List<(string name, int arity)>();
                int skip = 0;
                foreach (Match f in Regex.Matches(body, @"\bfunction\s+(\w+)\s*\(([^)]*)\)"))
                {
                    if (f.Index < skip) continue;
                    skip = Close(body, body.IndexOf('{', f.Index + f.Length) + 1);
                    funcs.Add((f.Groups[1].Value, f.Groups[2].Value.Split(',').Count(a => a.Trim() != "")));
                }
                var factory = engine.Evaluate("(function(){" + body + "\nreturn {" + string.Join(",", funcs.Select(f => f.name + ":" + f.name)) + "};})");

                var pkg = packages.LastOrDefault(p => p.p.Index < c.Index && p.end > c.Index).p;
                var tb = mb.DefineType((pkg == null ? "" : pkg.Groups[1].Value + ".") + c.Groups[1].Value, TypeAttributes.Public | TypeAttributes.Class);
                var js = tb.DefineField("__js", typeof(Func<string, object[], object>), FieldAttributes.Private);
                var create = tb.DefineField("__new", typeof(Func<Func<string, object[], object>>), FieldAttributes.Private | FieldAttributes.Static);
                var il = tb.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, Type.EmptyTypes).GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Call, typeof(object).GetConstructor(Type.EmptyTypes));
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldsfld, create);
                il.Emit(OpCodes.Callvirt, typeof(Func<Func<string, object[], object>>).GetMethod("Invoke"));
                il.Emit(OpCodes.Stfld, js);
                il.Emit(OpCodes.Ret);
                foreach (var (name, arity) in funcs)
                {
                    il = tb.DefineMethod(name, MethodAttributes.Public, typeof(object), Enumerable.Repeat(typeof(object), arity).ToArray()).GetILGenerator();
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldfld, js);
                    il.Emit(OpCodes.Ldstr, name);
                    il.Emit(OpCodes.Ldc_I4, arity);
                    il.Emit(OpCodes.Newarr, typeof(object));
                    for (int i = 0; i < arity; i++)
                    {
                        il.Emit(OpCodes.Dup);
                        il.Emit(OpCodes.Ldc_I4, i);
                        il.Emit(OpCodes.Ldarg, i + 1);
                        il.Emit(OpCodes.Stelem_Ref);
                    }
                    il.Emit(OpCodes.Callvirt, typeof(Func<string, object[], object>).GetMethod("Invoke"));
                    il.Emit(OpCodes.Ret);
                }
                tb.CreateType().GetField("__new", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new Func<Func<string, object[], object>>(() =>
                {
                    JsValue inst;
                    lock (engine) inst = engine.Invoke(factory);
                    return (name, args) => { lock (engine) return engine.Invoke(inst.Get(name), inst, args).ToObject(); };
                }));
            }
            return ab;
        }

        // index of the '}' closing the block whose body starts at i (skips strings and comments)
        static int Close(string s, int i)
        {
            for (int depth = 1; i < s.Length; i++)
            {
                char ch = s[i];
                if (ch == '"' || ch == '\'')
                    while (++i < s.Length && s[i] != ch) { if (s[i] == '\\') i++; }
                else if (ch == '/' && i + 1 < s.Length && s[i + 1] == '/') i = s.IndexOf('\n', i) < 0 ? s.Length : s.IndexOf('\n', i);
                else if (ch == '/' && i + 1 < s.Length && s[i + 1] == '*') i = s.IndexOf("*/", i + 2) < 0 ? s.Length : s.IndexOf("*/", i + 2) + 1;
                else if (ch == '{') depth++;
                else if (ch == '}' && --depth == 0) return i;
            }
            throw new FormatException("'}' expected");
        }
    }
}
