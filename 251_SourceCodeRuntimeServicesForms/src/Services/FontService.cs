/*
 * Serves font items from the fonts returned by the shared session data. GetItemDefinition and
 * GetComplexType pick a font by exact name, either serializing it into an archive stream or
 * passing it to the factory to fill in the complex-type result. FindComplexTypes yields type
 * references for fonts whose names match a wildcard query. Deploy reads a definition stream back
 * into a management font, applies model changes through the factory and deploys it. When
 * deployment assigns a different Guid, Deploy writes that Guid back into the model. Each method
 * throws ObjectDisposedException once the service is disposed.
 */
namespace SourceCode.Runtime.Services.Forms.Services {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;

    using SourceCode.ComponentModel;
    using SourceCode.ComponentModel.Design;
    using SourceCode.Framework;
    using SourceCode.Logging;
    using SourceCode.Runtime.Services.Extensibility;
    using SourceCode.Text.RegularExpressions;

    using _Font = SourceCode.Forms.Management.Font;
    using _IDeploymentContext = SourceCode.ComponentModel.Services.IDeploymentContext;
    using _Properties = SourceCode.Runtime.Services.Forms.Properties;

    [RuntimeServiceExport]
    [HandlesType("Font", "urn:SourceCode/SmartForms")]
    [HandlesType("urn:SourceCode/SmartForms/Font")]
    public class FontService : BaseService, IDisposable {
        /// <summary>
        /// Filled by composition import. It builds complex-type results and copies model changes
        /// onto a loaded font. Dispose sets it to null.
        /// </summary>
        [Import(typeof(IFontFactory))]
        private IFontFactory _factory;
        private bool disposed;

        public override Stream GetItemDefinition(MemberRefBase memberRef) {
            if (disposed) throw new ObjectDisposedException(this.GetType().FullName);
            if (memberRef == null) throw new ArgumentNullException("memberRef");

            TypeRef typeRef = (TypeRef)memberRef;
            if (typeRef == null) throw new InvalidCastException("memberRef");
            IEnumerable<_Font> fonts = _formsSessionData.GetFonts();
            if (fonts != null) {
                // Names are compared with ==, so the match is exact and case-sensitive. When no
                // font matches, the call falls through to the base implementation.
                _Font font = fonts.Where(f => f.Name == typeRef.Name).FirstOrDefault();
                if (font != null) {
                    SourceCode.Serialization.ArchiveX archive = SourceCode.Forms.Management.FormsManager.CreateAx();
                    font.Save(archive);
                    archive.Update();
                    // After Update, only the first Position bytes of the archive buffer are copied
                    // into the returned stream.
                    byte[] buffer = new byte[archive.Position];
                    Buffer.BlockCopy(archive.Buffer, 0, buffer, 0, archive.Position);
                    return buffer.ConvertToStream();
                }
            }

            return base.GetItemDefinition(memberRef);
        }

        internal override GetItemResult GetComplexType(GetItemOptions options, bool includeReferenceInfo) {
            if (disposed) throw new ObjectDisposedException(this.GetType().FullName);

            TypeRef typeRef = (TypeRef)options.Item;
            if (typeRef == null) throw new ObjectNullException("typeRef");

            // The base result is built first and passed by ref to the factory, which may replace
            // or extend it. When no font name matches, the base result is returned unchanged.
            GetItemResult result = base.GetComplexType(options, includeReferenceInfo);
            IEnumerable<_Font> fonts = _formsSessionData.GetFonts();
            if (fonts != null) {
                _Font font = fonts.Where(f => f.Name == typeRef.Name).FirstOrDefault();
                if (font != null) _factory.Generate(font, options, ref result);
            }

            return result;
        }

        internal override IEnumerable<TypedItemRefBase> FindComplexTypes(QueryItemOptions options) {
            // Because this is an iterator, the disposed check and the casts run only when
            // enumeration starts, not when the method is called.
            if (disposed) throw new ObjectDisposedException(this.GetType().FullName);

            TypeRef itemRef = (TypeRef)options.Item;
            if (itemRef == null) throw new ArgumentNullException("itemRef");

            // The wildcard context stays open for the whole enumeration and is disposed when the
            // consumer finishes or disposes the enumerator.
            using (IDisposable context = Wildcard.OpenContext()) {
                FormalNamespace formalNamespace = FormalNamespace.Parse(itemRef.Namespace);

                // A missing base type defaults to "*" for both namespace and name, so the
                // base-type checks below accept it.
                TypeRef baseTypeRef = itemRef.BaseType != null ? itemRef.BaseType : new TypeRef("*", "*");
                // Results are yielded only when the requested root namespace pattern matches the
                // font namespace and the base-type patterns match SmartForms "Font". Otherwise the
                // sequence is empty.
                if (Wildcard.Create(formalNamespace.RootNamespace).IsMatch("urn:SourceCode/SmartForms/Font") && Wildcard.Create(baseTypeRef.Namespace).IsMatch("urn:SourceCode/SmartForms") &&
                    Wildcard.Create(baseTypeRef.Name).IsMatch("Font")) {
                    IEnumerable<_Font> fonts = _formsSessionData.GetFonts();
                    if (fonts != null) {
                        Wildcard wc = Wildcard.Create(itemRef.Name);
                        IEnumerable<_Font> fontQuery = fonts.Where(c => wc.IsMatch(c.Name))
                            .Select(c => c);
                        if (fontQuery != null) {
                            foreach (_Font font in fontQuery) {
                                yield return font.GetTypeRef();
                            }
                        }
                    }
                }
            }
        }

        public override void Deploy(_IDeploymentContext context) {
            if (disposed) throw new ObjectDisposedException(this.GetType().FullName);

            // Exceptions from base.Deploy are not caught here. Only failures in the font
            // processing below become a Failed result.
            base.Deploy(context);

            try {
                ComplexType font = (ComplexType)context.Item;
                if (font != null && font.Definition != null) {
                    // Load the font ...
                    using (Stream stream = font.Definition.OpenRead()) {
                        byte[] buffer = stream.ConvertToByteArray();
                        if (buffer != null) {
                            SourceCode.Serialization.ArchiveX archive = new SourceCode.Serialization.ArchiveX(buffer);

                            _Font newFont = new _Font();
                            newFont.Load(archive);
                            if (newFont != null) {
                                _factory.ApplyChanges(font, newFont);

                                // The Guid is captured before DeployFont, so a Guid changed by
                                // deployment can be detected afterwards.
                                Guid id = newFont.Guid;
                                _formsSessionData.DeployFont(newFont);
                                // When the Guid changed, the model's Guid property is set to the
                                // deployed font's Guid inside a committed changeset.
                                if (newFont.Guid != id) {
                                    using (IModelChangeset changeset = font.Model.GetService<IChangesetManagerService>().Create(String.Format(_Properties.Resources.ChangeServiceChangeFontID, newFont.Guid, id))) {
                                        Property guidProperty = font.GetMember<Property>("Guid", font.CreateChildNamespace());
                                        if (guidProperty != null) guidProperty.Value = new ValueRef(newFont.Guid);

                                        changeset.Commit();
                                    }
                                }

                                // Success is set only when the item has a definition that loads.
                                // If the item or its definition is null, no result is assigned
                                // here.
                                context.Result = new DeploymentResult(DeploymentResultStatus.Success);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex) {
                // Failures are not rethrown. They are reported through context.Result with the
                // exception message and logged with event id 30003.
                context.Result = new DeploymentResult(DeploymentResultStatus.Failed, ex.Message, ex);
                _logger.LogExceptionInfo(30003, ex);
            }
        }

        protected override void Dispose(bool disposing) {
            if (!disposed) {
                // base.Dispose runs after this block on every call, including repeated ones.
                _factory = null;

                disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
