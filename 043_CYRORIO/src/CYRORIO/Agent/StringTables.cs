// Stands in for the product's hidden string tables (kw.pu, Token, Constant, Api.Sep_15, the hidden Resources entries):
// they are not decoded; each value is the accessor's own name, as in 065's Constants. The readable Resources entries
// carry their name's own words (and the spaces or format items where their callers join or format them).
namespace kw
{
    internal static class pu
    {
        internal static string BJ() => nameof(BJ);
        internal static string Bf() => nameof(Bf);
        internal static string Bt() => nameof(Bt);
        internal static string GY() => nameof(GY);
        internal static string GZ() => nameof(GZ);
        internal static string Gy() => nameof(Gy);
        internal static string Gz() => nameof(Gz);
        internal static string bR() => nameof(bR);
        internal static string br() => nameof(br);
        internal static string gA() => nameof(gA);
        internal static string gB() => nameof(gB);
        internal static string gC() => nameof(gC);
        internal static string gD() => nameof(gD);
        internal static string gE() => nameof(gE);
        internal static string gF() => nameof(gF);
        internal static string gG() => nameof(gG);
        internal static string gH() => nameof(gH);
        internal static string gI() => nameof(gI);
        internal static string gJ() => nameof(gJ);
        internal static string gK() => nameof(gK);
        internal static string ga() => nameof(ga);
        internal static string gb() => nameof(gb);
        internal static string gc() => nameof(gc);
        internal static string gd() => nameof(gd);
        internal static string ge() => nameof(ge);
        internal static string gf() => nameof(gf);
        internal static string gg() => nameof(gg);
        internal static string gh() => nameof(gh);
        internal static string gi() => nameof(gi);
        internal static string gj() => nameof(gj);
        internal static string gk() => nameof(gk);
    }
}

namespace CYRORIO.Agent.Detectors.Snmp.Detectors.Snmp
{
    internal static class Token
    {
        internal static string _068 => nameof(_068);
        internal static string _070 => nameof(_070);
        internal static string _071 => nameof(_071);
        internal static string _072 => nameof(_072);
        internal static string _073 => nameof(_073);
        internal static string _074 => nameof(_074);
        internal static string _075 => nameof(_075);
        internal static string _076 => nameof(_076);
        internal static string _bou => nameof(_bou);
    }
}

namespace CYRORIO.Agent
{
    internal static class Constant
    {
        internal static string BYQ18D => nameof(BYQ18D);
        internal static string C62OLe => nameof(C62OLe);
        internal static string Q5w4j4 => nameof(Q5w4j4);
        internal static string UEKo2s => nameof(UEKo2s);
        internal static string Vcz26Y => nameof(Vcz26Y);
        internal static string Wfw8Vf => nameof(Wfw8Vf);
        internal static string ZwdATL => nameof(ZwdATL);
        internal static string aAQ0tY => nameof(aAQ0tY);
        internal static string cU2iXV => nameof(cU2iXV);
        internal static string dnyvar => nameof(dnyvar);
        // The store's file search pattern: it matches the suffix its files are written with (cU2iXV).
        internal static string nyqc4e => "*" + cU2iXV;
        internal static string pOW4tm => nameof(pOW4tm);
        internal static string wiVo0n => nameof(wiVo0n);
        internal static string xYQ3XH => nameof(xYQ3XH);
        internal static string zieufk => nameof(zieufk);
    }

    internal static class Api
    {
        internal static class Sep_15
        {
            internal static string AppMutexPrefix => nameof(AppMutexPrefix);
            internal static string AppNamespace => nameof(AppNamespace);
            internal static string Appdata => nameof(Appdata);
            internal static string CachedMutex => nameof(CachedMutex);
            internal static string CachedMutexWithName => nameof(CachedMutexWithName);
            internal static string CachedMutexWithTimeout => nameof(CachedMutexWithTimeout);
            internal static string CommandRATurnOff => nameof(CommandRATurnOff);
            internal static string Exe => nameof(Exe);
            internal static string GettingCachedMutexInformationError => nameof(GettingCachedMutexInformationError);
            internal static string Log_analysis_64 => nameof(Log_analysis_64);
            internal static string OperatingSystemError => nameof(OperatingSystemError);
            internal static string OperatingSystemErrorText => nameof(OperatingSystemErrorText);
            internal static string ProcessAllowRestart => nameof(ProcessAllowRestart);
            internal static string ProcessApplicationHangUp => nameof(ProcessApplicationHangUp);
            internal static string ProcessBuildUrl => nameof(ProcessBuildUrl);
            internal static string ProcessCLIParameters => nameof(ProcessCLIParameters);
            internal static string ProcessError => nameof(ProcessError);
            internal static string ProcessExecutableLink => nameof(ProcessExecutableLink);
            internal static string ProcessExitCode => nameof(ProcessExitCode);
            internal static string ProcessParametersError => nameof(ProcessParametersError);
            internal static string ProcessPath => nameof(ProcessPath);
            internal static string ProcessShell => nameof(ProcessShell);
            internal static string ProcessShellEnd => nameof(ProcessShellEnd);
            internal static string ProcessSuccesWithWarning => nameof(ProcessSuccesWithWarning);
            internal static string RemoteAssistant => nameof(RemoteAssistant);
            internal static string Space => nameof(Space);
            internal static string TurnOnInProccesRa => nameof(TurnOnInProccesRa);
            internal static string TurnOnMsiRestart => nameof(TurnOnMsiRestart);
            internal static string TurnOnParameters => nameof(TurnOnParameters);
            internal static string UnableToRunUninstaller => nameof(UnableToRunUninstaller);
            internal static string UnableToTurnOffRa => nameof(UnableToTurnOffRa);
            internal static string UninstallProcessPath => nameof(UninstallProcessPath);
        }
    }

    internal static class Resources
    {
        internal static string Error_Cant_create_folder => "Error cant create folder ";
        internal static string Error_Command_exec => "Error command exec";
        internal static string Error_Decrypt => "Error decrypt";
        internal static string Error_Invoke_Command => "Error invoke command ";
        internal static string GknPz5 => nameof(GknPz5);
        internal static string GknPzX => nameof(GknPzX);
        internal static string GknQCx => nameof(GknQCx);
        internal static string GknUiQ(params object[] args) => nameof(GknUiQ);
        internal static string Gkt3X7 => nameof(Gkt3X7);
        internal static string Gkt6oJ => nameof(Gkt6oJ);
        internal static string Gkt6wN(params object[] args) => nameof(Gkt6wN);
        internal static string Info_Command_exec => "Info command exec";
        internal static string Info_Command_exec_2_args => "Info command exec 2 args {0} {1}";
        internal static string URL_check_for_the => "URL check for the ";
        internal static string Warning_CancelTaskError => "Warning cancel task error";
        internal static string Warning_DebugModeOffError => "Warning debug mode off error";
        internal static string Warning_DebugModeOnError => "Warning debug mode on error";
        internal static string Warning_GetTasksError => "Warning get tasks error";
        internal static string Warning_NetworkAgentModeOffError => "Warning network agent mode off error";
        internal static string Warning_NetworkAgentModeOnError => "Warning network agent mode on error";
        internal static string Warning_OperationNotSuccessful => "Warning operation not successful";
        internal static string is_forbidden => " is forbidden";
    }
}
