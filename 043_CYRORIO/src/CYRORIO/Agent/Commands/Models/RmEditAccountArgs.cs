/*
 * Serializable arguments for an account edit: a credentials object holding login and password
 * strings, and an edition string, all exposed as public fields.
 */
using System;
using System.Reflection;

namespace CYRORIO.Agent.Commands.Models;

[Serializable]
[Obfuscation(Exclude = true, ApplyToMembers = true, StripAfterObfuscation = false)]
public class RmEditAccountArgs
{
    public RmEditAccountCredentials Credentials;
    public string Edition;
}

[Serializable]
[Obfuscation(Exclude = true, ApplyToMembers = true, StripAfterObfuscation = false)]
public class RmEditAccountCredentials
{
    public string Login;
    public string Pass;
}
