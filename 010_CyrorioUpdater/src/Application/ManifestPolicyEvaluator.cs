using Cyrorio.Updater.Infrastructure;
using Cyrorio.Updater.Models;
using Cyrorio.Updater.Security;

namespace Cyrorio.Updater.Application;

public sealed record ManifestDecision(ManifestDecisionKind Kind, string Detail)
{
    public bool IsEligible => Kind == ManifestDecisionKind.Eligible;
}

public static class ManifestPolicyEvaluator
{
    public static ManifestDecision Evaluate(VerifiedUpdateManifest manifest, string ring, Version installed, Version? highestAccepted)
    {
        var version = StrictVersion.Format(manifest.Version);
        if (manifest.Manifest.KillSwitch)
        {
            return new(ManifestDecisionKind.KillSwitch, $"{version} is a kill switch");
        }

        if (!manifest.Manifest.Rings.Contains(ring, StringComparer.OrdinalIgnoreCase))
        {
            return new(ManifestDecisionKind.RingMismatch, $"{version} does not target ring {ring}");
        }

        if (manifest.Version <= installed)
        {
            return new(ManifestDecisionKind.NotNewerThanInstalled, $"{version} is not newer than installed {StrictVersion.Format(installed)}");
        }

        if (highestAccepted is not null && manifest.Version <= highestAccepted)
        {
            return new(ManifestDecisionKind.NotNewerThanHighestAccepted, $"{version} is not newer than highest accepted {StrictVersion.Format(highestAccepted)}");
        }

        return new(ManifestDecisionKind.Eligible, $"{version} is eligible for ring {ring}");
    }
}
