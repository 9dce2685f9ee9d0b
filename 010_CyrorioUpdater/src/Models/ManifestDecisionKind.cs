/*
 * Outcomes of judging a manifest, written to and read from JSON as member names.
 */
using System.Text.Json.Serialization;

namespace Cyrorio.Updater.Models;

[JsonConverter(typeof(JsonStringEnumConverter<ManifestDecisionKind>))]
public enum ManifestDecisionKind
{
    Eligible,
    KillSwitch,
    RingMismatch,
    NotNewerThanInstalled,
    NotNewerThanHighestAccepted
}
