// The broker's execution blocks, properties and list methods type their values with the
// SmartObject property types of the client API; the files name the type without a using line.
global using PropertyType = SourceCode.SmartObjects.Client.PropertyType;
