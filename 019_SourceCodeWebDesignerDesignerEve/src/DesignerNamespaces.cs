// A designer namespace YesNoControl imports holds nothing it uses, and no part holds a file of
// it: it is declared here, without types, so the import resolves. Nothing is compiled from this file.
namespace Sourcecode.WebDesigner.Designer.Clients { }
