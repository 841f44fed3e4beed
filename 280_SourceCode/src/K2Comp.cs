/*
 * Assembles C# or VB source from import names and class bodies, writes it beside the target
 * assembly and compiles it to disk with debug information. Callers call Init to pick the language
 * and output path, then add references, imports and classes, then call Compile, which builds the
 * source text first. K2Utilities.dll and KO.dll are always referenced from the K2Server folders,
 * so AddReference filters out other copies of them. Compiler errors, but not warnings, are logged
 * one by one before a failure is reported.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.CodeDom.Compiler;
using K2 = SourceCode.Workflow.Runtime;
using SourceCode.Workflow.Runtime;
using System.Reflection;
using Microsoft.VisualBasic;
using Microsoft.CSharp;
using System.IO;

enum Language
{
  CSharp,
  VB
}

class K2Comp
{
  public Language m_Language;
  public string m_FileName;
  public StringBuilder m_Code = new StringBuilder();
  public Assembly m_Assembly = null;
  public List<string> m_Classes = new List<string>();
  public List<string> m_References = new List<string>();
  public List<string> m_Imports = new List<string>();

  public K2Comp()
  {
  }
  public void Init(Language lang, string filename)
  {
    m_Language = lang;
    m_FileName = filename;
  }
  public void AddReference(string filename)
  {
    // Paths containing either name are skipped because Compile adds these two assemblies itself
    // from the K2Server folders.
    if (filename.IndexOf("K2Utilities.dll") == -1 && filename.IndexOf("KO.dll") == -1)
      m_References.Add(filename);
  }
  public void AddImport(string imp)
  {
    m_Imports.Add(imp);
  }
  public void AddClass(string name, string code)
  {
    // The class is public in both languages: C# wraps the body in braces, and VB closes it with
    // End Class.
    if (m_Language == Language.CSharp)
      m_Classes.Add("public class " + name + "\r\n{\r\n" + code + "\r\n}");
    else
      m_Classes.Add("Public Class " + name + "\r\n" + code + "\r\nEnd Class");
  }
  public void BuildCode()
  {
    // Imports are written first, then classes, each ending in CRLF. m_Code is appended to and
    // never cleared, so each call adds to the text already there.
    for (int i = 0; i < m_Imports.Count; i++)
    {
      if (m_Language == Language.CSharp)
      {
        m_Code.Append("using ");
        m_Code.Append(m_Imports[i]);
        m_Code.Append(";\r\n");
      }
      else
      {
        m_Code.Append("Imports ");
        m_Code.Append(m_Imports[i]);
        m_Code.Append("\r\n");
      }
    }
    for (int i = 0; i < m_Classes.Count; i++)
    {
      m_Code.Append(m_Classes[i]);
      m_Code.Append("\r\n");
    }
  }

  public void Compile()
  {
    ICodeCompiler compiler = null;
    CompilerParameters cp = new CompilerParameters();
    CompilerResults cres = null;
    VBCodeProvider vbc = null;
    CSharpCodeProvider csc = null;
    string filename = null;
    string code_ext = null;
    FileStream fs = null;
    StreamWriter sw = null;
    string[] lines = null;

    try
    {
      BuildCode();
      for (int i = 0; i < m_References.Count; i++)
        cp.ReferencedAssemblies.Add(m_References[i]);
      cp.ReferencedAssemblies.Add(K2Server.m_Folder + "\\K2Utilities.dll");
      cp.ReferencedAssemblies.Add(K2Server.m_HostedFolder + "\\KO.dll");
      compiler = null;
      if (m_Language == Language.CSharp)
      {
        csc = new CSharpCodeProvider();
        compiler = csc.CreateCompiler();
      }
      else
      {
        vbc = new VBCodeProvider();
        compiler = vbc.CreateCompiler();
      }
      cp.OutputAssembly = m_FileName;
      cres = null;
      cp.GenerateInMemory = false;
      cp.IncludeDebugInformation = true;
      if (m_Language == Language.CSharp)
        code_ext = ".cs";
      else
        code_ext = ".vb";
      // For example, C:\out\Proc.dll becomes C:\out\Proc.cs. The compiler reads the source from
      // this file, which stays beside the assembly.
      filename = m_FileName.Replace(".dll", code_ext);
      // The old file is removed first because FileMode.CreateNew throws when the file already
      // exists.
      if (File.Exists(filename))
        File.Delete(filename);
      fs = new FileStream(filename, System.IO.FileMode.CreateNew);
      sw = new StreamWriter(fs);
      sw.Write(m_Code.ToString());
      sw.Close();
      fs.Close();

      cres = compiler.CompileAssemblyFromFile(cp, filename);
      if (cres.Errors.Count > 0)
      {
        for (int i = 0; i < cres.Errors.Count; i++)
        {
          // Warnings are ignored. Each error is logged with message id 1 and its text as the only
          // parameter.
          if (cres.Errors[i].IsWarning == true)
            continue;
          lines = new string[1];
          lines[0] = cres.Errors[i].ToString();
          K2Server.GetLogger().LogMessage("K2Comp.Compile", 1, lines);
        }
        K2Server.GetLogger().ThrowLogMessage(GetType().ToString() + ".Compile", 28007, null);
      }
      return;
    }
    catch (Exception ex)
    {
      // An exception from any step ends here, including one raised by the error-path
      // ThrowLogMessage above. It is reported again as 28007 with the exception as its root.
      K2Server.GetLogger().ThrowLogMessage(this.GetType().ToString() + ".Compile", 28007, null, ex);
    }
  }
}
