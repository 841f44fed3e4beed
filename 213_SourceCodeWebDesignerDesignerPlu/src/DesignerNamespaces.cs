// Namespaces some of these files import hold nothing the files use, and no part holds a file of
// them (designer namespaces of another version): they are declared here, without types, so the
// imports resolve. Nothing is compiled from this file.
namespace Sourcecode.WebDesigner.Designer.ObjectModel { }
