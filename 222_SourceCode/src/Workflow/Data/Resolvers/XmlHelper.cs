// The resolvers read their runtime data through the workflow's XML helper (SourceCode.Workflow.Common,
// part 216), which holds the CreateXmlDocument(xml, preserveWhitespace) they call.
global using XmlHelper = SourceCode.Workflow.Common.XmlHelper;
