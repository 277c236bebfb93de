/*
 * Lists three connection states: Unknown, Ok and NotOk.
 */
namespace Galmevex.Log4View.Db
{
    enum DbConnectionState
    {
        Unknown,
        Ok,
        NotOk
    }
}
