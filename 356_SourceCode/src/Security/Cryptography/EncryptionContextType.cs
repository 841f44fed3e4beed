/*
 * Holds fixed Guid values, one per named encryption context, as static readonly fields of a struct
 * that carries no instance data, so callers read them as shared constants.
 */
using System;

namespace SourceCode.Security.Cryptography
{
	public struct EncryptionContextType
	{
		public static readonly Guid Root = new Guid("00000000-0000-0000-0000-000000000000");
		public static readonly Guid SingleSignOn = new Guid("D04D3B61-39C6-4D9E-8CB9-C12CE31AAE86");
		public static readonly Guid SmartObject = new Guid("572013F0-5236-4D38-836F-EEF87E7353D7");
		public static readonly Guid SmartBox = new Guid("46C45CD8-1392-445A-B8AA-E2D86DE138ED");
		public static readonly Guid HostServerConfiguration = new Guid("AD23A7BA-9DDA-4c66-85C2-604FE449DD83");
		public static readonly Guid OAuth = new Guid("227F5A30-B536-416C-89DB-A7EFEB7071B1");
	}
}
