/*
 * Names the sAMAccountType values read from directory results. GetIdentityType maps
 * SAM_GROUP_OBJECT, SAM_NON_SECURITY_GROUP_OBJECT and SAM_ALIAS_OBJECT to Group,
 * SAM_NORMAL_USER_ACCOUNT to User, and every other value to Unknown, including 0, which a missing
 * attribute reads as.
 */
namespace SourceCode.Sync.Providers.AD {
  public enum SAMAccountType {
    SAM_GROUP_OBJECT                = 0x10000000, /* 0x10000000 */
    SAM_NON_SECURITY_GROUP_OBJECT   = 0x10000001, /* 0x10000001 */
    SAM_ALIAS_OBJECT                = 0x20000000, /* 0x20000000 */
    SAM_NON_SECURITY_ALIAS_OBJECT   = 0x20000001, /* 0x20000001 */
    SAM_NORMAL_USER_ACCOUNT         = 0x30000000, /* 0x30000000 */
    SAM_MACHINE_ACCOUNT             = 0x30000001, /* 0x30000001 */
    SAM_TRUST_ACCOUNT               = 0x30000002, /* 0x30000002 */
    SAM_APP_BASIC_GROUP             = 0x40000000, /* 0x40000000 */
    SAM_APP_QUERY_GROUP             = 0x40000001, /* 0x40000001 */
    SAM_ACCOUNT_TYPE_MAX            = 0x7fffffff, /* 0x7fffffff */
  }
}
