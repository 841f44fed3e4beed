/*
 * Checks a license key and machine key pair against a licensing component opened on a folder. Both
 * keys are read from installer variables named by token properties, and another token names the
 * folder. Cloud and Five licenses are checked against one pair of product codes and Connect
 * against another, and the resulting state picks the Message. Commit writes both keys back under
 * their tokens.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using SourceCode.Install.Logging;
using SourceCode.Install.Licensing;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Validation.Validators
{
		public enum LicenseType
		{
			Cloud,
			Five,
			Connect
		}

	[Serializable]
	public class LicenseValidation : ValidatorBase
	{
			
		internal LicenseValidation()
		{
			InputType = ValidatorType.LicenseKey;
		}
	

		public string LicenseFolderToken { get; set; }
		public string LicenseKey { get; set; }
		public string LicenseKeyToken { get; set; }
		public LicenseType LicenseType { get; set; }
		public string LicenseSuffix { get; set; }
		public string MachineKey { get; set; }
		public string MachineKeyToken { get; set; }
		public override string Message { get; set; }

		
		public override void Commit()
        {
            Store.SetVariable(LicenseKeyToken, LicenseKey, VariableType.Normal);
			Store.SetVariable(MachineKeyToken, MachineKey, VariableType.Normal);
        }

			/// <summary>
			/// Gets the machine key for the component in the path
			/// </summary>
			/// <param name="root">top level directory</param>
			public string GetMachineKey(string root)
			{
					// LicenseSuffix is taken as relative to root, and the machine key is read from
					// a Licensing object opened on the combined path.
					var path = Path.Combine(root, LicenseSuffix);
					Log.Write($"Get key for {path}");
					var licensing = new Licensing.Licensing(path);
					return licensing.MachineKey;
			}

			public override string[] GetOutputVariables()
        {
            // Both token names are reported because Commit writes to both.
            return new string[] {LicenseKeyToken,MachineKeyToken};
        }

        public override void Tokenize()
        {
            LicenseKey = Store.GetVariable(LicenseKeyToken);
						MachineKey = Store.GetVariable(MachineKeyToken);
				}

        public override bool Validate()
        {
            Log.Write("Start.");

						// A missing key fails at once, without opening the licensing component.
						if (string.IsNullOrEmpty(MachineKey) || string.IsNullOrEmpty(LicenseKey))
						{
							Message = "Invalid License Key.";
							return false;
						}

					bool isValid = false;

					var licenseFolder = Store.GetVariable(LicenseFolderToken);

					Licensing.Licensing licensing = new Licensing.Licensing(licenseFolder);
					licensing.MachineKey = MachineKey;
					licensing.LicenseKey = LicenseKey;

					// Stays Unknown for any LicenseType outside the switch, which the default
					// branch below reports.
					Licensing.Licensing.LicenseState state = Licensing.Licensing.LicenseState.Unknown;
					switch (LicenseType)
					{
						case LicenseType.Cloud:
						case LicenseType.Five:
							state = licensing.GetLicenseState("K2PLATFORMCLASSIC", "K2PLATFORM");
							break;
						case LicenseType.Connect:
							state = licensing.GetLicenseState("K2Connect");
							break;
					}

					switch (state)
					{
						case Licensing.Licensing.LicenseState.Valid:
						// Message is cleared on success so no earlier failure text remains.
						Message = string.Empty;
						isValid = true;
						break;
						case Licensing.Licensing.LicenseState.Invalid:
						Message = "Invalid license type provided.";
						break;
						case Licensing.Licensing.LicenseState.Expired:
						Message = "License is expired.";
						break;
						// Covers Unknown and any other state the component returns.
						default:
						Message = "Unable to determine license type.";
						break;
					}
					
					Log.Write($"Valid: {isValid}");
					return isValid;
        }
    }
}
