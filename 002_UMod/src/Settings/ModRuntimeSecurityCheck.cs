/*
 * Chooses how much mod code is validated at runtime: none, only unchecked code, or all code every
 * time.
 */
namespace UMod.Settings
{
  public enum ModRuntimeSecurityCheck
  {
    NoCodeValidation,
    OnlyValidateUncheckedCode,
    AlwaysValidateCode
  }
}
