namespace Sourcecode.WebDesigner.Designer
{
    /// <summary>
    /// The names the plug-ins give an icon size, a saved object's kind and a popup animation, for
    /// the members that stand under other names here.
    /// </summary>
    public static class DesignerEnumNames
    {
        extension(ServerWizardIconSizes)
        {
            public static ServerWizardIconSizes Size16 => ServerWizardIconSizes.s16;
            public static ServerWizardIconSizes Size16x16 => ServerWizardIconSizes.s16;
        }

        extension(SaveObjectsForLaterUseTypes)
        {
            /// <summary>An expression saved by the expression builder (every kind but an inline function is one).</summary>
            public static SaveObjectsForLaterUseTypes Method => SaveObjectsForLaterUseTypes.Expression;

            /// <summary>An inline function saved by its editor.</summary>
            public static SaveObjectsForLaterUseTypes Function => SaveObjectsForLaterUseTypes.InlineFunction;
        }

        extension(PopupAnimations)
        {
            /// <summary>A popup that fades in: the animation that fades in from nearly clear.</summary>
            public static PopupAnimations Fade => PopupAnimations.SlideFade;
        }
    }
}
