/*
 * Evaluates a stored, compiled expression against live workflow data. OnGetValue reads an XML
 * payload holding Base64 expression bytes in /Value/Code and an ordered list of
 * /Value/Fields/Field strings. It loads an executor from those bytes and runs it, answering its
 * placeholder requests by resolving the matching field string through ResolverManager. It answers
 * its function calls through FunctionFieldPartResolver.
 */
using System;
using System.Xml;
using SourceCode.Workflow.Design;
using SourceCode.Framework.Data;
using SourceCode.KO;

namespace SourceCode.Workflow.Data.Resolvers
{
    public class ExpressionFieldPartResolver : RuntimeDataResolverBase
    {
        #region Properties (1) 

        public override string Id
        {
            get
            {
                return "71a54e2e-9109-41da-851d-ea8b86404e0c";
            }
        }

        #endregion Properties

        /// <summary>
        /// Evaluates the compiled expression held in the data and returns its result.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override object OnGetValue(string data)
        {

            XmlDocument xmlDoc = XmlHelper.CreateXmlDocument(data, false);

            XmlElement code = (XmlElement)xmlDoc.SelectSingleNode("/Value/Code");
            // A payload without a Code element yields null rather than an error; malformed Base64
            // in Code throws FormatException.
            if (code == null)
            {
                return null;
            }

            byte[] bytes = Convert.FromBase64String(code.InnerText);

            // Field order matters: the N-th Field element becomes placeholder index N, so the
            // expression's placeholder 1 reads the text of the second Field.
            XmlNodeList fields = xmlDoc.SelectNodes("/Value/Fields/Field");
            string[] runtimeDatas = new string[fields.Count];
            for (int i = 0; i < fields.Count; i++ )
            {
                runtimeDatas[i] = fields[i].InnerText;
            }

            // Everything needed has been copied into bytes and runtimeDatas, so the parsed
            // document is emptied before the expression runs.
            xmlDoc.RemoveAll();

            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(bytes))
            {
                var executor = Resolvers.Expressions.ExecutorFactory.GetExecutor(ms);

                // Placeholders are resolved lazily, only when the executor asks for them, and each
                // resolves through ResolverManager.GetValue on the stored field string; an index
                // past the field list throws IndexOutOfRangeException.
                EventHandler<SourceCode.Expressions.Sceil.PlaceholderRequestEventArgs> phHandler = (sender, e) =>
                    {
                        e.Value = ResolverManager.GetValue(runtimeDatas[e.Index]);
                    };

                EventHandler<SourceCode.Expressions.Sceil.FunctionCallEventArgs> funcHandler = (sender, e) =>
                    {
                        e.ReturnValue = FunctionFieldPartResolver.ExecuteFunction(e.Name, (object[])e.Arguments);
                    };

                // Handlers are attached after GetExecutor and before Execute, so every placeholder
                // and function request raised during execution is answered.
                executor.PlaceholderRequested += phHandler;
                executor.FunctionCalled += funcHandler;

                object retVal;
                try
                {
                    retVal = executor.Execute(ms);
                }
                finally
                {
                    // Detaching in finally keeps these closures, which capture this call's field
                    // list, off the executor after this call even when Execute throws.
                    executor.PlaceholderRequested -= phHandler;
                    executor.FunctionCalled -= funcHandler;
                }

                return retVal;
            }
        }
    }
}
