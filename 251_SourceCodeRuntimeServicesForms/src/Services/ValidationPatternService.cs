/*
 * Serves validation patterns held in the forms session data as complex types. Lookups by exact
 * name either return the pattern's serialized definition or let the factory fill in an item
 * result, and fall back to the base service when no pattern matches. Queries yield the type refs
 * of patterns whose names match a case-insensitive wildcard. Deploy deserializes a pattern from
 * the item definition, stores it in the session data and records success or failure on the
 * deployment context instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Forms.Management;
using SourceCode.Runtime.Services.Extensibility;
using SourceCode.Logging;
using SourceCode.Serialization;
using SourceCode.SmartObjects.Client;
using SourceCode.Text.RegularExpressions;
using System.ComponentModel.Composition;

namespace SourceCode.Runtime.Services.Forms.Services
{
	[RuntimeServiceExport]
	[HandlesType("ValidationPattern", "urn:SourceCode/SmartForms", HandlesTypeFlags.All)]
	[HandlesType("urn:SourceCode/SmartForms/ValidationPattern")]
	public class ValidationPatternService : BaseService, System.IDisposable
	{
		#region Fields

		/// <summary>
		/// Filled by MEF composition through the Import attribute and used both to build item
		/// results and to apply deployed changes; it is set to null on dispose.
		/// </summary>
		[Import(typeof(IValidationPatternFactory))]
		IValidationPatternFactory _factory;

		bool disposed;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ValidationPatternService"/> class.
		/// </summary>
		public ValidationPatternService()
		{
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Gets the item definition.
		/// </summary>
		/// <param name="memberRef">The member ref.</param>
		/// <returns></returns>
		public override Stream GetItemDefinition(MemberRefBase memberRef)
		{
			if(this.disposed){throw new ObjectDisposedException(this.GetType().FullName);}
			if(memberRef == null){throw new ArgumentNullException("memberRef");}

			// Only a TypeRef is accepted; any other MemberRefBase raises InvalidCastException
			// instead of reaching the base service.
			var tr = memberRef as TypeRef;
			if(tr == null){throw new InvalidCastException("memberRef");}

			#region SmartForms

			var vp = _formsSessionData.GetValidationPatterns();
			if(vp != null)
			{
				// String == is an exact, case-sensitive match, and only the first pattern with
				// that name is used.
				ValidationPattern p = vp.Where(p1 => p1.Name == tr.Name).FirstOrDefault();
				if(p != null)
				{
					var ax = FormsManager.CreateAx();
					p.Save(ax);
					ax.Update();

					// Only the first ax.Position bytes of the archive buffer are copied, so with a
					// 4096-byte buffer and Position 300 the stream holds 300 bytes.
					byte[] bytes = new byte[ax.Position];
					Buffer.BlockCopy(ax.Buffer, 0, bytes, 0, ax.Position);
					return bytes.ConvertToStream();
				}
			}

			#endregion

			// Reached when the session data has no patterns or none with this name.
			return base.GetItemDefinition(memberRef);
		}

		/// <summary>
		/// Gets the type of the complex.
		/// </summary>
		/// <param name="options">The options.</param>
		/// <param name="includeReferenceInfo">if set to <c>true</c> [include reference info].</param>
		/// <returns></returns>
		internal override GetItemResult GetComplexType(GetItemOptions options, bool includeReferenceInfo)
		{
			if(this.disposed){throw new ObjectDisposedException(this.GetType().FullName);}
			TypeRef tr = options.Item as TypeRef;
			if(tr == null){throw new ObjectNullException("typeRef");}

			// The base result is built first; the factory then receives it by ref and may change
			// or replace it for a matching pattern.
			GetItemResult itemResult = base.GetComplexType(options, includeReferenceInfo);

			#region SmartForms

			var vp = _formsSessionData.GetValidationPatterns();
			if(vp != null)
			{
				ValidationPattern p = vp.Where(p1 => p1.Name == tr.Name).FirstOrDefault();
				if(p != null){_factory.Generate(p, options, ref itemResult);}
			}

			#endregion

			return itemResult;
		}

		/// <summary>
		/// Finds the type of the complex.
		/// </summary>
		/// <param name="options">The options.</param>
		/// <returns></returns>
		internal override IEnumerable<TypedItemRefBase> FindComplexTypes(QueryItemOptions options)
		{
			// Because this method uses yield return, these checks and the lookup run only when the
			// caller starts enumerating, not when it is called.
			if(this.disposed){throw new ObjectDisposedException(this.GetType().FullName);}
			TypeRef tr = options.Item as TypeRef;
			if(tr == null){throw new System.ArgumentNullException("itemRef");}

			#region SmartForms

			// Every wildcard created inside this context matches case-insensitively and
			// culture-invariantly; the context is disposed when enumeration ends.
			using(Wildcard.OpenContext(WildcardOptions.CultureInvariant | WildcardOptions.IgnoreCase))
			{
				FormalNamespace ns = FormalNamespace.Parse(tr.Namespace);
				// A missing base type becomes "*" for namespace and name, so it matches any base
				// type.
				TypeRef baseType = tr.BaseType != null ? tr.BaseType : new TypeRef("*", "*", (TypeRef)null);

				// Unless the query's namespace and base-type patterns match the validation pattern
				// namespace and type, the method yields nothing.
				if(Wildcard.Create(ns.RootNamespace).IsMatch("urn:SourceCode/SmartForms/ValidationPattern") && Wildcard.Create(baseType.Namespace).IsMatch("urn:SourceCode/SmartForms") && Wildcard.Create(baseType.Name).IsMatch("ValidationPattern"))
				{
					IEnumerable<ValidationPattern> vp = _formsSessionData.GetValidationPatterns();
					if(vp != null)
					{
						// The requested name is itself a pattern, so "Email*" would match
						// "EmailAddress".
						Wildcard wc = Wildcard.Create(tr.Name);
						IEnumerable<ValidationPattern> vps = vp.Where(p => wc.IsMatch(p.Name)).Select(p => p);
						if(vps != null)
						{
							foreach(ValidationPattern p in vps){yield return p.GetTypeRef();}
						}
					}
				}
			}

			#endregion
		}

		#endregion

		#region ModelService - Deploy

		/// <summary>
		/// Deploys the specified context.
		/// </summary>
		/// <param name="context">The context.</param>
		public override void Deploy(IDeploymentContext context)
		{
			if(this.disposed){throw new ObjectDisposedException(this.GetType().FullName);}
			// The base deploy runs first; any result it sets is overwritten below once a pattern
			// is deployed.
			base.Deploy(context);

			try
			{
				ComplexType item = context.Item as ComplexType;
				// If the item is not a ComplexType or has no definition, context.Result is left as
				// the base set it.
				if(item != null && item.Definition != null)
				{
					using(Stream s = item.Definition.OpenRead())
					{
						byte[] buffer = s.ConvertToByteArray();
						if(buffer != null)
						{
							ArchiveX ax = new ArchiveX(buffer);
							ValidationPattern p = new ValidationPattern() as ValidationPattern;
							p.Load(ax);
							if(p != null)
							{
								// The factory copies the item's changes onto the loaded pattern
								// before it is stored.
								_factory.ApplyChanges(item, p);
								// The Guid is captured before deploying so a different Guid
								// reported back by the session data can be detected and reported
								// as Failed with the name, expected and actual Guid.
								Guid def = p.Guid;
								_formsSessionData.DeployValidationPattern(p);
								if(p.Guid != def)
								{
									context.Result = new DeploymentResult(DeploymentResultStatus.Failed, string.Format(Properties.Resources.DeploymentResultValidationPatternDeployedWrongGuidFromServer, new object[] {p.Name, def, p.Guid}));
								}
								else
								{
									context.Result = new DeploymentResult(DeploymentResultStatus.Succeeded);
								}
							}
						}
					}
				}
			}
			catch(System.Exception exc)
			{
				context.Result = new DeploymentResult(DeploymentResultStatus.Failed, exc.Message, exc);
				_logger.LogExceptionInfo(30003, exc);
			}
		}

		#endregion

		#region IDisposable

		/// <summary>
		/// Releases all resources used by this <see cref="System.ComponentModel.Component"/>.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// Repeated calls skip the reset, but base.Dispose is called every time.
			if(!this.disposed)
			{
				this._factory = null;

				this.disposed = true;
			}
			base.Dispose(disposing);
		}

		#endregion
	}
}
