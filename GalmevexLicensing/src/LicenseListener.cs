/*
 * Counts how many running instances share one serial number by exchanging small UDP datagrams on a
 * fixed port, and raises LicenseCountExceeded once that count reaches the licensed number.
 * StartListening broadcasts a Request carrying this instance's host name, serial and a
 * per-instance id, then binds the listening port and arms an asynchronous receive. RequestReceived
 * decodes each datagram through GetRequest and ReadRequest, records the sender in _licenseUsers,
 * answers Requests with a Response and re-arms the receive. Messages use a hand-made binary format
 * in WriteRequest and ReadRequest that both sides must keep in step.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;

using log4net;

namespace Galmevex.Licensing
{
    public sealed class LicenseListener : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LicenseListener));

        /// <summary>
        /// Serials starting with this prefix are counted per running instance on the same host;
        /// other serials are counted per remote IP address.
        /// </summary>
        public const string FixedSerialPrefix = "%fsp%";
        private const int ListenPort = 38672;

        private readonly string _hostName;
        private readonly Guid _instanceId;
        /// <summary>
        /// Holds instance ids for prefixed serials and sender IP addresses for the others; entries
        /// are only ever added.
        /// </summary>
        private readonly IList<string> _licenseUsers = new List<string>();
        private readonly int _licenseCount;
        private readonly string _ownSerialNumber;

        private UdpClient _client;

        public event LicenseCountExceededDlgt LicenseCountExceeded;

        public LicenseListener(string ownSerialNumber, int licenseCount)
        {
            _ownSerialNumber = ownSerialNumber;
            _licenseCount = licenseCount;
            _hostName = Environment.MachineName;
            _instanceId = Guid.NewGuid();
        }

        public LicenseListener(string ownSerialNumber, int licenseCount, string hostName)
        {
            _ownSerialNumber = ownSerialNumber;
            _licenseCount = licenseCount;
            _hostName = hostName;
            _instanceId = Guid.NewGuid();
        }

        public void Dispose()
        {
            if (_client != null)
            {
                _client.Close();
                _client = null;
            }
        }

        public void StartListening()
        {
            // A separate sending socket with broadcast enabled; the listening socket is opened
            // only after the request has gone out.
            var sender = new UdpClient { EnableBroadcast = true, ExclusiveAddressUse = false };
            var request = new LicenseRequest(_hostName) { SerialNumber = _ownSerialNumber, RequestType = RequestType.Request, InstanceId = _instanceId };
            var ipep = new IPEndPoint(BroadcastAddress, ListenPort);
            SendRequest(sender, request, ipep);
            System.Threading.Thread.Sleep(100);
            Logger.Info("Waiting for responses");
            try
            {
                _client = new UdpClient(ListenPort);
                _client.BeginReceive(RequestReceived, null);
            }
            catch (SocketException ex)
            {
                // Error code 10048 is the case logged as the port already being registered;
                // _client then stays null, so this instance sends its request but never receives
                // or counts anything. Other socket errors propagate.
                if (ex.ErrorCode == 10048)
                {
                    Logger.InfoFormat("Port {0} already registered", ListenPort);
                }
                else
                    throw;
            }
        }

        /// <summary>
        /// The appSettings entry "LicenseListener.BroadcastAddress" points the broadcast at one
        /// address, e.g. 127.0.0.1 for instances on this machine; without it the broadcast goes out.
        /// </summary>
        private static IPAddress BroadcastAddress
        {
            get
            {
                var address = ConfigurationManager.AppSettings["LicenseListener.BroadcastAddress"];
                // An unparsable setting makes IPAddress.Parse throw FormatException out of
                // StartListening.
                return String.IsNullOrEmpty(address) ? IPAddress.Broadcast : IPAddress.Parse(address);
            }
        }

        private void RequestReceived(IAsyncResult ar)
        {
            try
            {
                IPEndPoint ep;
                var response = GetRequest(ar, out ep);
                // Only datagrams carrying this instance's own serial are processed; others, and
                // datagrams that failed to decode, are skipped before receiving again.
                if (ar.IsCompleted && response != null && response.SerialNumber == _ownSerialNumber) // is it an own request?
                {
                    var receivedSerialNumber = response.SerialNumber;
                    // Prefixed serials are counted only from instances on the same host, keyed by
                    // instance id, so each instance on the machine takes one license.
                    if (receivedSerialNumber.StartsWith(FixedSerialPrefix, StringComparison.Ordinal) && response.HostName == _hostName)
                    {
                        // handle possible shared users here
                        var uid = response.InstanceId.ToString();
                        if (!_licenseUsers.Contains(uid))
                        {
                            // adding only non-multiple (install-id based) licenses
                            _licenseUsers.Add(uid);
                            // Fires when the count reaches the license count, not only above it:
                            // with _licenseCount 3 the third distinct user gives Count 3 > 2. It
                            // fires again for each new user after that.
                            if (_licenseUsers.Count > _licenseCount - 1 && LicenseCountExceeded != null)
                            {
                                LicenseCountExceeded(_licenseUsers.Count, _licenseCount);
                            }
                        }
                    }
                    // Serials of three characters or fewer are ignored by this branch.
                    if (receivedSerialNumber.Length > 3 && !receivedSerialNumber.StartsWith(FixedSerialPrefix, StringComparison.Ordinal))
                    // do not handle own requests check for fixed requests!
                    {
                        // handle false SerialNumbers!
                        var uid = ep.Address.ToString();
                        if (!_licenseUsers.Contains(uid))
                        {
                            Logger.InfoFormat("Response received from {0}: SN: {1}", ep, receivedSerialNumber);
                            // Senders with this instance's host name are answered but never added,
                            // so instances on the same machine do not use up a license here; the
                            // count check below still runs.
                            if (response.HostName != _hostName)
                            {
                                // Host name to exclude the single (install id based) license users for counting 
                                _licenseUsers.Add(uid);
                            }
                            if (_licenseUsers.Count > _licenseCount - 1 && LicenseCountExceeded != null)
                            {
                                LicenseCountExceeded(_licenseUsers.Count, _licenseCount);
                            }
                        }
                        // Only Requests are answered, and the answer is a Response, so two
                        // instances do not keep replying to each other.
                        if (response.RequestType == RequestType.Request) // when received request then answer
                        {
                            Logger.InfoFormat("Anwering request from {0}: SN: {1}", ep, receivedSerialNumber);
                            response.RequestType = RequestType.Response;
                            // The reply reuses the received object, so it carries the requester's
                            // own host name and ids back, sent from the listening socket to the
                            // sender's endpoint.
                            SendRequest(_client, response, ep);
                        }
                    }
                }
                // Re-arms the receive for the next datagram; once Dispose has set _client to null
                // the loop stops.
                if (_client != null)
                    _client.BeginReceive(RequestReceived, null); // listen again.
            }
            catch (Exception ex)
            {
                Logger.Error("Exception in RequestReceived()", ex);
            }
        }

        private void SendRequest(UdpClient udp, LicenseRequest request, IPEndPoint ep)
        {
            // The whole message is serialized first, then at most 2048 bytes of it are sent as a
            // single datagram.
            var s = new MemoryStream();
            WriteRequest(s, request);
            s.Position = 0;
            var buf = new byte[2048];
            var bytesRead = s.Read(buf, 0, 2048);
            udp.Send(buf, bytesRead, ep);
        }

        private LicenseRequest GetRequest(IAsyncResult ar, out IPEndPoint ep)
        {
            // Placeholder endpoint; EndReceive replaces it with the actual sender.
            ep = new IPEndPoint(IPAddress.Any, ListenPort);
            try
            {
                if (_client != null)
                {
                    Byte[] receiveBytes = _client.EndReceive(ar, ref ep);
                    if (receiveBytes.Length > 0)
                    {
                        // ReadRequest throws SerializationException for malformed or unknown
                        // datagrams; those are dropped without logging and null is returned.
                        return ReadRequest(receiveBytes);
                    }
                }
            }
            catch (SerializationException)
            {
                // do not handle listenr messages
            }
            catch (Exception ex)
            {
                Logger.Error("Exception in LicenseListener.GetRequest", ex);
            }
            return null;
        }

        /// <summary>
        /// Wire order: host name and serial as WriteString fields, request type as a 4-byte int,
        /// then InstalledId and InstanceId as 16 bytes each; ReadRequest must read the same fields
        /// in the same order.
        /// </summary>
        private static void WriteRequest(Stream s, LicenseRequest request)
        {
            var writer = new BinaryWriter(s);
            WriteString(writer, request.HostName);
            WriteString(writer, request.SerialNumber);
            writer.Write((int)request.RequestType);
            writer.Write(request.InstalledId.ToByteArray());
            writer.Write(request.InstanceId.ToByteArray());
            writer.Flush();
        }

        private static LicenseRequest ReadRequest(byte[] data)
        {
            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                try
                {
                    var request = new LicenseRequest(ReadString(reader));
                    request.SerialNumber = ReadString(reader);
                    var requestType = reader.ReadInt32();
                    // Unknown type values are rejected so unrelated datagrams on the port are not
                    // taken for requests.
                    if (!Enum.IsDefined(typeof(RequestType), requestType))
                        throw new SerializationException("Unknown request type");
                    request.RequestType = (RequestType)requestType;
                    request.InstalledId = ReadGuid(reader);
                    request.InstanceId = ReadGuid(reader);
                    return request;
                }
                catch (EndOfStreamException ex)
                {
                    // Truncated data becomes a SerializationException so that GetRequest drops it
                    // quietly.
                    throw new SerializationException("Incomplete license request", ex);
                }
            }
        }

        /// <summary>
        /// A boolean flag precedes the string so null survives the round trip; BinaryWriter then
        /// writes the string with its length prefix.
        /// </summary>
        private static void WriteString(BinaryWriter writer, string value)
        {
            writer.Write(value != null);
            if (value != null)
                writer.Write(value);
        }

        private static string ReadString(BinaryReader reader)
        {
            return reader.ReadBoolean() ? reader.ReadString() : null;
        }

        private static Guid ReadGuid(BinaryReader reader)
        {
            var bytes = reader.ReadBytes(16);
            // ReadBytes returns fewer bytes at the end of the stream instead of throwing, so the
            // length is checked here.
            if (bytes.Length != 16)
                throw new SerializationException("Incomplete license request");
            return new Guid(bytes);
        }
    }

    /// <summary>
    /// Receives the number of users counted so far and the number the license allows.
    /// </summary>
    public delegate void LicenseCountExceededDlgt(int licensesUsed, int licencesAllowed);

    [Serializable]
    internal class LicenseRequest
    {
        private readonly string _hostName;

        public LicenseRequest(string hostName)
        {
            _hostName = hostName;
        }

        public string HostName
        {
            get { return _hostName; }
        }

        public string SerialNumber { get; set; }
        public RequestType RequestType { get; set; }
        public Guid InstalledId { get; set; }
        public Guid InstanceId { get; set; }
    }

    /// <summary>
    /// On the wire Request is written as 0 and Response as 1, so reordering or inserting members
    /// breaks exchange with running instances.
    /// </summary>
    public enum RequestType
    {
        Request,
        Response
    }
}
