namespace CYRORIO.Utils.Helpers;

public static class TimeHelper
{
    /// <summary>
    /// Guards the offset so a reader never sees a half-written TimeSpan, since a 64-bit struct
    /// field is not read atomically on every platform.
    /// </summary>
    private static readonly object _Clock = new();
    private static volatile bool _synchronizedTime;
    /// <summary>
    /// Server clock minus local UTC clock; for example a server 90 seconds ahead stores +00:01:30.
    /// </summary>
    private static TimeSpan _deltaTaskserver = TimeSpan.Zero;
    
    /// <summary>
    /// Retourne l'heure <b>UTC</b> actuel du serveur.
    /// </summary>
    /// <returns>La date/heure UTC actuel.</returns>
    public static DateTime GetServerUtcTime()
    {
        DateTime now;
        
        lock (_Clock)
        {
            now = DateTime.UtcNow;
            // Applies the stored offset to the local clock, so the result drifts only with local
            // clock drift since the last sync.
            now = now.Add(_deltaTaskserver);
        }
        
        return now;
    }
    
    /// <summary>
    /// Définit l'heure <b>UTC</b> actuel du serveur.
    /// </summary>
    public static void SetServerUtcTime(DateTime value)
    {
        lock (_Clock)
        {
            _synchronizedTime = true;
            // Records only the offset, not the value, so later reads keep advancing; server
            // 12:00:30 against local 12:00:00 gives +30 s.
            _deltaTaskserver = value - DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Retourne l'heure <b>UTC</b> actuel. <br/>
    /// Utilisez plûtot pour tout ce qui est <b>CRITIQUE</b> (ex: date limite de paiement, etc). <br/>
    /// Exemple d'une réelle utilisation: <br/>
    /// client téléversement : date d'expiration du lien : 16/01/2024 13:00:00 <br/>
    /// serveur téléversement : request.Timestamp &lt; 16/01/2024 13:00:00 <br/>
    /// </summary>
    /// <returns>La date/heure UTC actuel.</returns>
    public static DateTime GetUtcTime()
    {
        // Before any call to SetServerUtcTime the flag is false and plain local UTC is returned,
        // with no lock taken.
        return _synchronizedTime ? GetServerUtcTime() : DateTime.UtcNow;
    }
}
