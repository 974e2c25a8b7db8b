// Stand-in for the Windows credential locker: one file, three lines a credential
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Windows.Security.Credentials;

public class PasswordCredential
{
    public string Resource;
    public string UserName;
    public string Password;

    public PasswordCredential(string resource = null, string userName = null, string password = null)
    {
        Resource = resource;
        UserName = userName;
        Password = password;
    }

    // Fill in the password from the vault
    public void RetrievePassword()
    {
        Password = PasswordVault.Load().First(c => c.Resource == Resource && c.UserName == UserName).Password;
    }
}

public class PasswordVault
{
    private static readonly string VAULT_FILE = Environment.GetFolderPath(
        Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create) + "/PasswordVault";

    internal static IEnumerable<PasswordCredential> Load()
    {
        var lines = File.Exists(VAULT_FILE) ? File.ReadAllLines(VAULT_FILE) : new string[0];
        return lines.Chunk(3).Select(c => new PasswordCredential(c[0], c[1], c[2]));
    }

    // As on Windows, without their passwords
    public IReadOnlyList<PasswordCredential> FindAllByResource(string resource)
    {
        // Returns an empty list when nothing matches, where Windows throws instead.
        return Load().Where(c => c.Resource == resource).Select(c => new PasswordCredential(resource, c.UserName)).ToList();
    }

    public void Add(PasswordCredential credential)
    {
        Save(Load().Append(credential));
    }

    public void Remove(PasswordCredential credential)
    {
        Save(Load().Where(c => c.Resource != credential.Resource || c.UserName != credential.UserName));
    }

    private static void Save(IEnumerable<PasswordCredential> creds)
    {
        File.WriteAllLines(VAULT_FILE, creds.SelectMany(c => new[] { c.Resource, c.UserName, c.Password }));
    }
}
