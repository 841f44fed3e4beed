/// <summary>
/// The native utility object Module1 constructs and destroys in place; it holds no managed state.
/// </summary>
internal struct K2Util
{
}
