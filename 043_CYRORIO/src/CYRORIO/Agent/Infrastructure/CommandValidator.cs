/*
 * Checks an incoming command envelope against the local device, the clock and its payload hash. It
 * returns the first failure found, along with the job state to report. The checks run in this
 * order: device, expiry, future issue time, idempotency key, hash.
 */
using Cyrorio.Contracts;

namespace Cyrorio.Agent.Infrastructure;

public sealed record CommandValidationResult(
    bool IsValid,
    JobState RejectionState,
    string? Error)
{
    /// <summary>
    /// One shared instance; its RejectionState holds Delivered.
    /// </summary>
    public static CommandValidationResult Valid { get; } = new(true, JobState.Delivered, null);
}

public static class CommandValidator
{
    private static readonly TimeSpan MaximumClockSkew = TimeSpan.FromMinutes(5);

    public static CommandValidationResult Validate(
        AgentCommandEnvelope command,
        Guid localDeviceId,
        DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(command);

        if (command.DeviceId != localDeviceId)
            return new(false, JobState.Rejected, "The command targets a different device.");

        // An ExpiresAt exactly equal to now already counts as expired; expiry is reported as
        // Expired even when later checks would also fail.
        if (command.ExpiresAt <= now)
            return new(false, JobState.Expired, "The command has expired.");

        // Allows for clock skew, e.g. a command issued four minutes ahead of now passes and one
        // issued six minutes ahead is rejected.
        if (command.IssuedAt > now + MaximumClockSkew)
            return new(false, JobState.Rejected, "The command issue time is too far in the future.");

        if (string.IsNullOrWhiteSpace(command.IdempotencyKey) || command.IdempotencyKey.Length > 256)
            return new(false, JobState.Rejected, "The command has an invalid idempotency key.");

        // The hash check runs last, after the cheaper field checks.
        if (!CommandIntegrity.PayloadHashMatches(command.Payload, command.PayloadHash))
            return new(false, JobState.Rejected, "The command payload hash does not match.");

        return CommandValidationResult.Valid;
    }
}
