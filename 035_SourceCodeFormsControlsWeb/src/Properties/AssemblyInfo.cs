using System.Runtime.CompilerServices;

// The renderer (319) builds the render version map before it renders a form or view (RenderVersionMap.EnsureRenderVersionMap).
[assembly: InternalsVisibleTo("SourceCode.Forms.Rendering.Web")]
