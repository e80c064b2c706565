// Stand-in for the game's login server and game server (not handed over): one console program on
// 127.0.0.1, built on the game's own MxNetwork framing and its CroodsLibs data layer and tables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using CroodsLibs;
using MxNetwork;
using UnityEngine;
using static CroodsLibs.LocalData;

namespace GameServer
{
    /// <summary>
    /// Accounts, tokens and sessions live in memory and are lost on exit; tribes and everything in
    /// them live in the data layer's registries. Every packet is handled inline, under one lock, in
    /// the order it arrives, and gets exactly one ack with its token.
    /// </summary>
    public static partial class Server
    {
        class Account
        {
            public int ID, TribeID;
            public string Name, Password;
        }

        class Note
        {
            public int Id, Type;
            public string Title, Content, Time;
        }

        class Listener : MxNwkListener
        {
            public int Port { get { return ((IPEndPoint)m_sockListener.LocalEndPoint).Port; } }
        }

        class Channels : MxNwkObsChannel
        {
            public override bool OnConnected(int h, uint local_type, uint local_id, uint remote_type, uint remote_id, string ip)
            {
                lock (Gate) { Open.Add(h); }
                return true;
            }

            public override bool OnDisConnected(int h, int error, uint local_type, uint local_id, uint remote_type, uint remote_id, string ip)
            {
                lock (Gate)
                {
                    Open.Remove(h);
                    Account a;
                    if (Sessions.Remove(h, out a))
                    {
                        TribeInfo.Instance.GetTribeInst(a.TribeID)?.GoOffline();
                    }
                }
                return true;
            }

            public override bool OnRecvPacket(int h, MxNwkPacket pkt)
            {
                Handle(h, pkt);
                return true;
            }
        }

        /// <summary>An error reply: the ack carries this code in its result field.</summary>
        class Fail : Exception
        {
            public readonly DBRetType Code;
            public Fail(DBRetType code) { Code = code; }
        }

        // The login server's own codes (NetworkDefine.ErrorStrings) that DBRetType has no name for.
        const DBRetType NameEmpty = (DBRetType)0x65000004, PasswordEmpty = (DBRetType)0x65000005;

        static readonly object Gate = new object();
        static readonly Channels Obs = new Channels();
        static readonly HashSet<int> Open = new HashSet<int>();
        static readonly Dictionary<int, Account> Sessions = new Dictionary<int, Account>();
        static readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>(), Tokens = new Dictionary<string, Account>();
        static readonly List<Note> Notes = new List<Note>();
        static readonly Dictionary<string, Dictionary<int, int>> Cards = new Dictionary<string, Dictionary<int, int>>();
        static readonly HashSet<string> UsedCards = new HashSet<string>();
        static Listener LoginListener, GameListener;
        static int LastAccountID, CurVersion, MinVersion;

        public static int LoginPort { get { return LoginListener.Port; } }
        public static int GamePort { get { return GameListener.Port; } }

        public static int Main(string[] args)
        {
            try
            {
                Start(args);
            }
            catch (IOException e)
            {
                Log(e.Message);
                return 1;
            }
            ManualResetEventSlim done = new ManualResetEventSlim();
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; done.Set(); }))
            {
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
                new Thread(() =>
                {
                    string line;
                    while ((line = Console.ReadLine()) != null && line.Trim() != "quit") { }
                    done.Set();
                }) { IsBackground = true }.Start();
                done.Wait();
            }
            Stop();
            return 0;
        }

        public static void Start(int loginPort, int gamePort, params string[] options)
        {
            Start(new[] { "--login-port", loginPort.ToString(), "--game-port", gamePort.ToString() }.Concat(options).ToArray());
        }

        /// <summary>
        /// Options: --login-port N (9001), --game-port N (9002, at most 32767: the client reads it as
        /// i16), --min-version N (the shipped version.txt), --announce "TITLE|CONTENT" and
        /// --offline "TITLE|CONTENT" (an announcement, an offline notice), --giftcard CODE or
        /// CODE=PRODUCT:NUM,... (a code known besides LocalGiftcardData's Names; a bare CODE gives the
        /// first table card's rewards). Throws IOException when a port cannot be opened.
        /// </summary>
        public static void Start(params string[] args)
        {
            lock (Gate)
            {
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                CommonManager.Instance.IsServer = true;
                CommonManager.Instance.ClearAllInsts();
                // The server's IDs start far above those a client's own save hands out (GameData).
                CommonManager.Instance.Initialize(5000000, 50000000);
                LocalDataManager.Instance.Initialize();
                LocalDataManager.Instance.LoadData((int)Application.platform);
                CurVersion = MinVersion = int.Parse(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "version.txt")).Trim());
                Accounts.Clear();
                Tokens.Clear();
                Notes.Clear();
                Cards.Clear();
                UsedCards.Clear();
                foreach (GiftcardData g in LocalDataManager.Instance.DataBank.GiftcardDB.Values)
                {
                    Cards[g.Name] = g.StorageInstList.GroupBy(s => s.ProductID).ToDictionary(s => s.Key, s => s.Sum(x => x.Count));
                }

                int login = 9001, game = 9002;
                for (int i = 0; i + 1 < args.Length; i += 2)
                {
                    string v = args[i + 1];
                    switch (args[i])
                    {
                        case "--login-port": login = int.Parse(v); break;
                        case "--game-port": game = int.Parse(v); break;
                        case "--min-version": MinVersion = int.Parse(v); break;
                        case "--announce": AddNote(BoardCastType.Normal, v); break;
                        case "--offline": AddNote(BoardCastType.Offline, v); break;
                        case "--giftcard": AddCard(v); break;
                        default: Log("unknown option {0}", args[i]); break;
                    }
                }

                // MxNetworkManager caps the thread pool when it is made; the server keeps the usual limits.
                int workers, io;
                ThreadPool.GetMaxThreads(out workers, out io);
                MxNetworkManager.GetInstance();
                ThreadPool.SetMaxThreads(workers, io);
                LoginListener = Listen(login, (uint)NetworkDefine.Node.LoginServer);
                GameListener = Listen(game, (uint)NetworkDefine.Node.GameServer);
                Log("listening login 127.0.0.1:{0} game 127.0.0.1:{1}", LoginPort, GamePort);
            }
        }

        /// <summary>Closes both ports and every open connection; the accounts are dropped at the next Start.</summary>
        public static void Stop()
        {
            lock (Gate)
            {
                LoginListener?.Dispose();
                GameListener?.Dispose();
                foreach (int h in Open.ToArray())
                {
                    MxNetworkManager.GetInstance().CloseChannel(h);
                }
                Log("stopped");
            }
        }

        static Listener Listen(int port, uint node)
        {
            Listener l = new Listener();
            MxNwkObsListener o = new MxNwkObsListener();
            if (!l.Create(new MxNwkListenerDesc("127.0.0.1", port, false, node, 0), o, Obs))
            {
                throw new IOException("cannot listen on 127.0.0.1:" + port);
            }
            o.Handle = l;
            return l;
        }

        static void AddNote(BoardCastType type, string v)
        {
            string[] s = v.Split('|');
            Notes.Add(new Note { Id = Notes.Count + 1, Type = (int)type, Title = s[0], Content = s.Length > 1 ? s[1] : "", Time = DateTime.Now.ToString("yyyy-MM-dd HH:mm") });
        }

        static void AddCard(string v)
        {
            string[] s = v.Split('=');
            Cards[s[0]] = s.Length > 1
                ? s[1].Split(',').Select(x => x.Split(':')).ToDictionary(x => int.Parse(x[0]), x => int.Parse(x[1]))
                : new Dictionary<int, int>(Cards.Values.FirstOrDefault() ?? new Dictionary<int, int>());
        }

        static void Log(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }

        /// <summary>
        /// Runs the handler registered under the packet's id (the client's parser key) and acks a
        /// request with what it wrote, or with its error code. A packet without a handler, or whose
        /// handler breaks, is logged and left without a reply.
        /// </summary>
        static void Handle(int h, MxNwkPacket pkt)
        {
            NetProtocol id = (NetProtocol)pkt.GetPacketID();
            lock (Gate)
            {
                Action<Req> handler;
                if (!Handlers.TryGetValue(id, out handler))
                {
                    Log("unanswered 0x{0:X8} {1}: no handler", (uint)id, id);
                    return;
                }
                Req r = new Req(pkt, h);
                try
                {
                    try
                    {
                        handler(r);
                    }
                    catch (Fail e)
                    {
                        r.A = new MxNwkPacket(MxNwkPacket.MxNwkPacketType.NPT_ACK);
                        r.A.SetPacketResult((uint)e.Code);
                        Log("0x{0:X8} {1}: error 0x{2:X8}", (uint)id, id, (uint)e.Code);
                    }
                    if (pkt.GetPacketType() == (byte)MxNwkPacket.MxNwkPacketType.NPT_REQUEST)
                    {
                        MxNetworkManager.GetInstance().SendAck(pkt, r.A);
                    }
                }
                catch (Exception e)
                {
                    Log("unanswered 0x{0:X8} {1}: {2}", (uint)id, id, e);
                }
            }
        }
    }
}
