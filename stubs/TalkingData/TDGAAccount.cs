// Plain stand-in for the TalkingData analytics account: it logs what it is given.
using UnityEngine;

public enum AccountType
{
    ANONYMOUS,
    REGISTERED
}

public class TDGAAccount
{
    private string accountId;

    public static TDGAAccount SetAccount(string accountId)
    {
        Debug.Log("TDGAAccount.SetAccount: " + accountId);
        return new TDGAAccount { accountId = accountId };
    }

    public void SetAccountName(string accountName)
    {
        Debug.Log("TDGAAccount " + accountId + " name: " + accountName);
    }

    public void SetAccountType(AccountType type)
    {
        Debug.Log("TDGAAccount " + accountId + " type: " + type);
    }
}
