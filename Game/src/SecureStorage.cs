/*
 * Stores integer balances, purchase flags and raw strings by key in an ES2Prefs opened with its
 * encryption option. Each read passes a fallback value: 0, false or an empty string.
 */
using PelnoNor.Utils;

public class SecureStorage
{
    private readonly ES2Prefs _prefs;

    public SecureStorage(string es2Identifier)
    {
        _prefs = new ES2Prefs(es2Identifier, ES2Prefs.EncryptionType.Encryption);
    }

    public void CreditBalance(string key, int amount)
    {
        int balance = _prefs.Get(key, 0);
        _prefs.Set(key, balance + amount);
    }

    public void DebitBalance(string key, int amount)
    {
        // Read-modify-write with no lower bound: a balance of 5 debited by 8 stores -3.
        int balance = _prefs.Get(key, 0);
        _prefs.Set(key, balance - amount);
    }

    public int GetBalance(string key)
    {
        return _prefs.Get(key, 0);
    }

    public void SetPurchased(string key)
    {
        _prefs.Set(key, true);
    }

    public bool HasPurchase(string key)
    {
        return _prefs.Get(key, false);
    }

    public string GetRawString(string key)
    {
        return _prefs.Get(key, string.Empty);
    }
}
