/*
 * File access conditions passed to the create-file call; numbers must match the native enum
 * exactly.
 */
namespace Welmeno.CardManager.Card.Win32.MD
{
    public enum CARD_FILE_ACCESS_CONDITION
    {
        InvalidAc = 0,
        EveryoneReadUserWriteAc = 1,
        UserWriteExecuteAc = 2,
        EveryoneReadAdminWriteAc = 3,
        UnknownAc = 4,
        UserReadWriteAc = 5,
        AdminReadWriteAc = 6
    }
}
