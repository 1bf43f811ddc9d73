/*
 * Runs a static multi-port TCP server built on SocketAsyncEventArgs. Callers first call
 * FunCObleRen to size the buffers, pool and connection semaphore, then Init with callbacks to
 * pre-build one token per connection, then FunListen for each port. Each accept takes a semaphore
 * permit, pops a token's receive args, reports the new connection and starts a receive loop. That
 * loop passes every chunk to the receive callback until a zero-byte or failed read, or a read
 * that can't be posted, reaches CloseClientSocket, which returns the args and the permit. Sends go
 * through a per-token queue guarded by m_bSendBusy, so only one SendAsync is outstanding per
 * connection, and each finished send is reported on a thread-pool thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Runtime.Remoting.Messaging;
using System.Collections;
 
 
//Socket通信模型
/*          Server                                           Client
   socket->bind->listen->accept->recv/send->close       socket->connect->send/recv->close
 */
namespace ObleRen
{
    /// <summary>
    /// 异步发送结束回调对象
    /// </summary>
    public class CSendCache
    {
        /// <summary>
        /// 回调
        /// </summary>
        /// <param name="p_SendCache"></param>
        public delegate void CallBackSendEnd(CSendCache p_SendCache);
 
 
        /// <summary>
        /// 
        /// </summary>        
        public object m_oCustom = null;
        /// <summary>
        /// 
        /// </summary>
        public byte[] m_Buffer = null;
        /// <summary>
        /// 
        /// </summary>
        public CallBackSendEnd FunCallBackSendEnd = null;
        /// <summary>
        /// 处理结果
        /// 0初始化  1压入发送队列并发送 2弹出发送队列并发送
        /// </summary>
        public int m_iResult = 0;
        /// <summary>
        /// Set by the private FunSend, so an end-of-send callback can tell which connection the
        /// message belonged to.
        /// </summary>
        public AsyncUserToken m_Token = null;
    }
 
    /// <summary>
    /// 一个AsyncUserToken值对应一个连接，token中存储客户端的套接口
    /// </summary>
    public class AsyncUserToken
    {
        /// <summary>
        /// 连接时间
        /// </summary>
        public DateTime m_ConnectTime;
        /// <summary>
        /// 索引
        /// </summary>
        public int m_Id = 0;
 
        /// <summary>
        /// 
        /// </summary>        
        public Socket Socket = null;
        public object m_oUserObj = null;
        /// <summary>
        /// 
        /// </summary>        
        public byte[] m_bReseive = new byte[0];
        /// <summary>
        /// 
        /// </summary>        
        public int m_Port = 0;
        /// <summary>
        /// 
        /// </summary>        
        public int m_ProtocolType = CObleRen.QUADATIA_TcpTokenProtocolType_QUADATIA_YP;
 
        /// <summary>
        /// 接收对象
        /// </summary>
        public SocketAsyncEventArgs m_SocketAsyncEventArgsReceive = null;
        /// <summary>
        /// 发送对象
        /// </summary>
        public SocketAsyncEventArgs m_SocketAsyncEventArgsSend = null;
        /// <summary>
        /// 发送忙
        /// </summary>
        public bool m_bSendBusy = false;
        /// <summary>
        /// 发送缓存
        /// </summary>
        public Queue<CSendCache> m_queueSend = new Queue<CSendCache>();
        /// <summary>
        /// 
        /// </summary>
        public CSendCache m_oSendCache = null;
        /// <summary>
        /// 发送流水号
        /// </summary>
        public UInt16 m_LastSerialNumberSend = 100;

    }

    /// <summary>
    /// User token of one port's accept args. It carries the port and protocol type into every
    /// AsyncUserToken accepted there, and it is the object passed to the listen-close callback.
    /// </summary>
    public class AsyncUserTokenListen
    {
        /// <summary>
        /// 
        /// </summary>
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// 
        /// </summary>        
        public Socket listenSocket = null;
        /// <summary>
        /// 
        /// </summary>        
        public SocketAsyncEventArgs m_SocketAsyncEventArgs = null;
        /// <summary>
        /// 服务端口
        /// </summary>        
        public int m_Port = 0;
        /// <summary>
        /// 
        /// </summary>        
        public int m_ProtocolType = CObleRen.QUADATIA_TcpTokenProtocolType_QUADATIA_YP;
    }
 
    /// <summary>
    /// All state is static, so one process hosts one server. FunCObleRen must run before Init,
    /// because Init uses the buffer manager and pool it creates.
    /// </summary>
    public class CObleRen
    {
        /// <summary>
        /// 协议类型：YP（7E 协议），FunListen 把它交给端口上接入的每个连接
        /// </summary>
        public const int QUADATIA_TcpTokenProtocolType_QUADATIA_YP = 1;

        /// <summary>
        /// 连接回调
        /// </summary>
        /// <param name="p_Object"></param>
        public delegate void CallBack(object p_Object);
 
        /// <summary>
        /// 收到消息回调
        /// </summary>
        /// <param name="p_Object"></param>
        public delegate void CallBackReceive(AsyncUserToken p_Token, byte[] p_Buffer, int p_Offset, int p_Len);

        /// <summary>
        /// 连接关闭
        /// </summary>
        static CallBack FunCallBackConnectClose = null;
        /// <summary>
        /// 新连接
        /// </summary>
        private static CallBack FunCallBackConnectNew = null;
        /// <summary>
        /// 收到消息
        /// </summary>
        private static CallBackReceive FunCallBackReceive = null;
        /// <summary>
        /// 监听关闭
        /// </summary>
        private static CallBack FunCallBackListionClose = null;
        private static Int32 m_numConnections;   //最大并发数
        /// <summary>
        /// With one pre-allocated operation per connection, only receives get space in the shared
        /// buffer; sends use each message's own array.
        /// </summary>
        private static Int32 opsToPreAlloc = 1;    // read, write (don't alloc buffer space for accepts)
        private static Int32 m_receiveBufferSize = 0; //缓冲区大小
        // represents a large reusable set of buffers for all socket operations
        private static BufferManager m_bufferManager;
        // pool of reusable SocketAsyncEventArgs objects for write, read and accept socket operations
        private static SocketAsyncEventArgsPool m_readWritePool;
        /// <summary>
        /// Grows by every received chunk and is reset only by FunCObleRen; Interlocked.Add wraps
        /// it to negative after Int32.MaxValue bytes.
        /// </summary>
        private static Int32 m_totalBytesRead;  //总的收到字节
        private static Int32 m_numConnectedSockets;  //记录已连上的Socket个数
        /// <summary>
        /// Listening sockets keyed by port; an entry is removed only in FunListenCloseExe, after
        /// that port's accept fails.
        /// </summary>
        private static Dictionary<Int32, Socket> m_listenSocketPool = new Dictionary<int, Socket>();
        //控制并发量
        static Semaphore m_maxNumberAcceptedClients;
        /// <summary>
        /// Last issued connection id: the first client gets 1, and because CloseClientSocket sets
        /// m_Id back to 0, a token with m_Id 0 has no live connection.
        /// </summary>
        static Int32 m_iConnectId = 0;
        static Object m_oConnectIdLock = new Object();
 
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="numConnections">最大连接数</param>
        /// <param name="receiveBufferSize">缓冲区大小</param>
        public static void FunCObleRen(Int32 numConnections, Int32 receiveBufferSize)
        {
            m_totalBytesRead = 0;
            m_numConnectedSockets = 0;
            m_numConnections = numConnections;
            // Example: 100 connections of 1024 bytes ask the buffer manager for 1024 * 100 * 1 =
            // 102400 bytes, with 1024 bytes per receive.
            m_receiveBufferSize = receiveBufferSize;
            // allocate buffers such that the maximum number of sockets can have one outstanding read and 
            //write posted to the socket simultaneously  
            m_bufferManager = new BufferManager(receiveBufferSize * numConnections * opsToPreAlloc, receiveBufferSize);
 
            // The pool is presized for twice the connection count, but Init pushes only one
            // receive args per connection.
            m_readWritePool = new SocketAsyncEventArgsPool(numConnections * 2);
            // Starts full at numConnections permits. StartAccept takes one before every accept and
            // CloseClientSocket gives it back, so with 100 permits the 101st concurrent client
            // waits in StartAccept.
            m_maxNumberAcceptedClients = new Semaphore(numConnections, numConnections);
        }
 
        /// <summary>
        /// 预分配  
        /// </summary>
        private static void Init()
        {
            // Allocates one large byte buffer which all I/O operations use a piece of.  This gaurds 
            // against memory fragmentation
            m_bufferManager.InitBuffer();
 
            SocketAsyncEventArgs l_ReadWriteReceive;
            SocketAsyncEventArgs l_ReadWriteSend;
            // Builds one token per allowed connection, with a paired receive args and send args
            // that share it as UserToken and both complete into IO_Completed.
            for (int i = 0; i < m_numConnections; i++)
            {
                //Pre-allocate a set of reusable SocketAsyncEventArgs
                l_ReadWriteReceive = new SocketAsyncEventArgs();
                l_ReadWriteReceive.Completed += new EventHandler<SocketAsyncEventArgs>(IO_Completed);
 
                l_ReadWriteSend = new SocketAsyncEventArgs();
                l_ReadWriteSend.Completed += new EventHandler<SocketAsyncEventArgs>(IO_Completed);
                AsyncUserToken l_oToken = new AsyncUserToken();
                l_oToken.m_SocketAsyncEventArgsReceive = l_ReadWriteReceive;
                l_oToken.m_SocketAsyncEventArgsSend = l_ReadWriteSend;
                l_ReadWriteReceive.UserToken = l_oToken;
                l_ReadWriteSend.UserToken = l_oToken;
                // assign a byte buffer from the buffer pool to the SocketAsyncEventArg object
                m_bufferManager.SetBuffer(l_ReadWriteReceive);
                // Only the receive args gets a buffer slice and enters the pool. The send args is
                // reached through the token and takes its buffer from each message in the send
                // path.
                m_readWritePool.Push(l_ReadWriteReceive);
            }
        }
 
        /// <summary>
        /// 连接代理
        /// </summary>        
        public static void Init( CallBack p_CallBackConnectNew,
                                CallBackReceive p_CallBackReceive,
                                CallBack p_CallBackConnectClose, 
                                CallBack p_CallBackListenClose)
        {
            // Callbacks are combined with +=, so each call adds to rather than replaces earlier
            // handlers, and null arguments leave existing ones as they are.
            Init();
 
            if (null != p_CallBackConnectNew)
            {
                FunCallBackConnectNew += p_CallBackConnectNew;
            }
            if (null != p_CallBackReceive)
            {
                FunCallBackReceive += p_CallBackReceive;
            }
            if (null != p_CallBackConnectClose)
            {
                FunCallBackConnectClose += p_CallBackConnectClose;
            }
            if (null != p_CallBackListenClose)
            {
                FunCallBackListionClose += p_CallBackListenClose;
            }
        }
 
        /// <summary>
        /// 监听
        /// </summary>
        public static void FunListen(int p_Port, int p_ProtocolType)
        {
            lock (m_listenSocketPool)
            {
                // If the port already has a listener, this closes it and returns without
                // reopening. The pending accept then fails, and FunListenCloseExe removes the
                // entry and raises the listen-close callback.
                if (m_listenSocketPool.ContainsKey(p_Port))
                {
                    (m_listenSocketPool[p_Port]).Close();
                    return;
                }
            }
            // create the socket which listens for incoming connections
            IPEndPoint l_localEndPoint = new IPEndPoint(IPAddress.Any, p_Port);
            Socket l_listenSocketTemp = new Socket(l_localEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            // IPAddress.Any binds all local IPv4 interfaces. Bind throws to the caller, before
            // anything is recorded, if the port cannot be bound.
            l_listenSocketTemp.Bind(l_localEndPoint);
            // start the server with a listen backlog of the maximum number of connections
            l_listenSocketTemp.Listen(m_numConnections);
 
            lock(m_listenSocketPool)
            {
                // Registered before the first accept is posted, so FunStopListen and the failure
                // cleanup can always find it.
                m_listenSocketPool[p_Port] = l_listenSocketTemp;
            }
 
            // post accepts on the listening socket
            SocketAsyncEventArgs l_SocketAsyncEventArgs = new SocketAsyncEventArgs();           
            // Each port gets its own accept args, reused for every accept on that port and
            // completing into AcceptEventArg_Completed.
            l_SocketAsyncEventArgs.Completed += new EventHandler<SocketAsyncEventArgs>(AcceptEventArg_Completed);
            AsyncUserTokenListen l_SocketAsyncUserTokenListen = new AsyncUserTokenListen();
            l_SocketAsyncUserTokenListen.listenSocket = l_listenSocketTemp;
            l_SocketAsyncUserTokenListen.m_Port = p_Port;
            l_SocketAsyncUserTokenListen.m_ProtocolType = p_ProtocolType;
            l_SocketAsyncUserTokenListen.m_SocketAsyncEventArgs = l_SocketAsyncEventArgs;
            l_SocketAsyncEventArgs.UserToken = l_SocketAsyncUserTokenListen;
            l_SocketAsyncEventArgs.AcceptSocket = null;
            StartAccept(l_SocketAsyncEventArgs);
        }

        /// <summary>
        /// 准备接受新的客户请求调用BeginAccept或AcceptAsync
        /// </summary>
        /// <param name="acceptEventArg"></param>
        public static void StartAccept(SocketAsyncEventArgs acceptEventArg)
        {
            // Cleared so the reused args carries no previous client's socket into the next accept.
            acceptEventArg.AcceptSocket = null;
            try
            {
                // Blocks the calling thread, which may be an I/O completion thread from
                // ProcessAccept, until a connection slot is free.
                m_maxNumberAcceptedClients.WaitOne();
                bool willRaiseEvent = ((AsyncUserTokenListen)acceptEventArg.UserToken).listenSocket.AcceptAsync(acceptEventArg);
                // A false return means the accept finished synchronously and no Completed event
                // will fire, so it is handled inline here.
                if (!willRaiseEvent)
                {
                    ProcessAccept(acceptEventArg);
                }
            }
            catch (Exception)
            {
                // Any failure here, such as a listening socket already closed, ends listening on
                // this port.
                FunListenCloseExe(acceptEventArg);
            }
        }

        private static void AcceptEventArg_Completed(object sender, SocketAsyncEventArgs e)
        {
            try
            {
                // Exceptions are swallowed so that nothing escapes onto the I/O completion thread.
                ProcessAccept(e);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 处理客户端请求事件  
        /// </summary>
        /// <param name="e"></param>
        private static void ProcessAccept(SocketAsyncEventArgs e)
        {
            SocketAsyncEventArgs l_IOReceive = null;
            AsyncUserToken l_UserToken;
            // A failed accept, including the abort caused by closing the listener, goes to
            // FunListenCloseExe instead of re-arming the accept.
            if (e.SocketError == SocketError.Success)
            {
                //原子操作增1  
                Interlocked.Increment(ref m_numConnectedSockets);
                // A failure while setting up this one client closes it and frees its slot, and
                // the port still re-arms its accept afterwards.
                try
                {
                    //连接成功设置Socket  
                    l_IOReceive = m_readWritePool.Pop();
                    l_UserToken = (AsyncUserToken)l_IOReceive.UserToken;
                    l_UserToken.Socket = e.AcceptSocket;                    
                    // Port and protocol type are copied from the listener's token, so callbacks
                    // can tell which listening port a client came in on.
                    l_UserToken.m_Port = ((AsyncUserTokenListen)e.UserToken).m_Port;
                    l_UserToken.m_ProtocolType = ((AsyncUserTokenListen)e.UserToken).m_ProtocolType;
                    l_UserToken.m_ConnectTime = DateTime.Now;
                    lock (m_oConnectIdLock)
                    {
                        // Incremented under a lock so that concurrent accepts on different ports
                        // never hand out the same id.
                        ++m_iConnectId;
                        l_UserToken.m_Id = m_iConnectId;
                    }
                    
                    // The connect callback runs before the first receive is posted, so
                    // per-connection state it sets up is ready before any receive callback for
                    // this token.
                    if(null != FunCallBackConnectNew)
                    {
                        FunCallBackConnectNew(l_UserToken);
                    }
                    //尝试接收信息
                    bool willRaiseEvent = e.AcceptSocket.ReceiveAsync(l_IOReceive);

                    // A synchronous receive raises no Completed event, so its data is processed
                    // here directly.
                    if (!willRaiseEvent)
                    {
                        ProcessReceive(l_IOReceive);
                    }
                }
                catch (Exception)
                {
                    if (null != l_IOReceive)
                    {
                        CloseClientSocket(l_IOReceive);
                    }
                }
                //尝试重新监听客户端连接请求
                StartAccept(e);
            }
            else
            {
                FunListenCloseExe(e);
            }
        }
 
        /// <summary>
        /// 释放连接对象
        /// </summary>
        /// <param name="p_Token"></param>
        public static void FunStopConnection(AsyncUserToken p_Token)
        {
            //断开连接
            if (p_Token.Socket != null)
            {
                try
                {
                    // Only the socket is closed here; the token is reset and returned to the pool
                    // later, when its pending receive fails, or the next receive can't be posted,
                    // and reaches CloseClientSocket.
                    p_Token.Socket.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 监听停止
        /// </summary>
        /// <param name="e"></param>
        private static void FunListenCloseExe(SocketAsyncEventArgs e)
        {

            try
            {
                AsyncUserTokenListen l_AsyncUserTokenLister = (AsyncUserTokenListen)e.UserToken;
                //通知监听路由器
                if (null != FunCallBackListionClose)
                {
                    // The callback runs before the port is removed from the dictionary and its
                    // socket is closed, so it still sees the listener's port and protocol type.
                    FunCallBackListionClose(l_AsyncUserTokenLister);
                }
                lock (m_listenSocketPool)
                {
                    if (m_listenSocketPool.ContainsKey(l_AsyncUserTokenLister.m_Port))
                    {
                        m_listenSocketPool.Remove(l_AsyncUserTokenLister.m_Port);
                    }
                }
                l_AsyncUserTokenLister.listenSocket.Close();
                // Gives back the permit StartAccept took before the accept that failed.
                m_maxNumberAcceptedClients.Release();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 完成接收或发送信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void IO_Completed(object sender, SocketAsyncEventArgs e)
        {
            try
            {
                // determine which type of operation just completed and call the associated handler
                switch (e.LastOperation)
                {
                    // Both the receive args and the send args of every token complete here;
                    // LastOperation picks the handler, and any other operation is ignored.
                    case SocketAsyncOperation.Receive:
                        ProcessReceive(e);
                        break;
                    case SocketAsyncOperation.Send:
                        ProcessSend(e);
                        break;
                }
 
            }
            catch (Exception)
            {
            }
        }
 
        /// <summary>
        /// 接收
        /// </summary>
        /// <param name="e"></param>
        private static void ProcessReceive(SocketAsyncEventArgs e)
        {
            AsyncUserToken l_UserToken = (AsyncUserToken)e.UserToken;
 
            // Zero bytes with Success means the peer closed its side; both that and any socket
            // error end the connection.
            if (e.BytesTransferred > 0 && e.SocketError == SocketError.Success)
            {
                //原子操作
                //计算增加接收到总字节数  
                Interlocked.Add(ref m_totalBytesRead, e.BytesTransferred);
                if (null != FunCallBackReceive)
                {
                    // e.Buffer is the shared pooled buffer, and Offset marks this connection's
                    // slice. The data stays valid only until the ReceiveAsync below reuses the
                    // slice, so the callback must copy whatever it keeps before returning.
                    FunCallBackReceive(l_UserToken, e.Buffer, e.Offset, e.BytesTransferred);
                }

                //继续准备接收新的数据
                //获取连接通道  
                Boolean willRaiseEvent;
                try
                {
                    willRaiseEvent = l_UserToken.Socket.ReceiveAsync(e);
                }
                catch (Exception)
                {
                    // The callback may have closed the socket (FunStopConnection), so no receive
                    // can be posted; the connection ends here instead.
                    CloseClientSocket(e);
                    return;
                }

                if (!willRaiseEvent)
                {
                    // Each synchronously completed receive recurses once here before the next read
                    // is posted.
                    ProcessReceive(e);
                }
            }
            else
            {
                CloseClientSocket(e);
            }
        }
 
        /// <summary>
        /// 发送
        /// </summary>
        /// <param name="e"></param>
        private static void ProcessSend(SocketAsyncEventArgs e)
        {
            AsyncUserToken l_UserToken = e.UserToken as AsyncUserToken;
            CSendCache l_SendCache;
            bool l_bSignal;
            bool l_bWillRaiseEvent;
            if (e.SocketError == SocketError.Success)
            {
                // m_oSendCache is the message that just finished. m_iResult 1 marks completion
                // through the Completed event.
                if (null != l_UserToken.m_oSendCache.FunCallBackSendEnd)
                {
                    //发送成功压入发送队列并发送
                    l_UserToken.m_oSendCache.m_iResult = 1;
                    // 以下Item值发送极少出错，如果有引用赋值
                    // 必须对Item值进行保存
                    ThreadPool.QueueUserWorkItem(new WaitCallback(FunSendCallBackThread), l_UserToken.m_oSendCache);
                }
                // Dequeuing the next message or clearing the busy flag happens under the same lock
                // FunSend uses to test the flag. A concurrent FunSend therefore either enqueues
                // before this check, or sees the flag cleared and sends by itself.
                lock (l_UserToken.m_queueSend)
                {
                    l_SendCache = null;
                    l_bSignal = false;
                    if(0 < l_UserToken.m_queueSend.Count)
                    {
                        l_SendCache = l_UserToken.m_queueSend.Dequeue(); 
                        l_bSignal = true;
                    }
                    else
                    {
                        l_UserToken.m_bSendBusy = false;
                    }
                }
                if(true == l_bSignal)
                {
                    l_UserToken.m_SocketAsyncEventArgsSend.SetBuffer(l_SendCache.m_Buffer, 0, l_SendCache.m_Buffer.Length);
                    // m_oSendCache is replaced by the next message, which is why the finished one
                    // was handed to its callback directly rather than read from the token later.
                    l_UserToken.m_oSendCache = l_SendCache;
                    try
                    {
                        l_bWillRaiseEvent = l_UserToken.Socket.SendAsync(l_UserToken.m_SocketAsyncEventArgsSend);
                    }
                    catch (Exception)
                    {
                        // The send never started, so the busy flag is cleared; else every later send
                        // would only queue.
                        l_UserToken.m_bSendBusy = false;
                        throw;
                    }

                    if (false == l_bWillRaiseEvent)
                    {
                        if (null != l_SendCache.FunCallBackSendEnd)
                        {
                            //发送成功压入发送队列并发送
                            l_SendCache.m_iResult = 2;
                            // 以下Item值发送极少出错，如果有引用赋值
                            // 必须对Item值进行保存
                            ThreadPool.QueueUserWorkItem(new WaitCallback(FunSendCallBackThread), l_SendCache);
                        }
                        // A synchronous completion raises no event, so the rest of the queue is
                        // drained directly.
                        FunSendContinue(l_UserToken);
                    }
                }
            }
            else
            {
                // On a failed send the socket is only closed; queued messages stay until
                // CloseClientSocket clears them.
                FunStopConnection(l_UserToken);
            }
        }
 
        /// <summary>
        /// 关闭Socket连接
        /// </summary>
        /// <param name="e"></param>
        private static void CloseClientSocket(SocketAsyncEventArgs e)
        {
            AsyncUserToken l_UserToken = e.UserToken as AsyncUserToken;
            try
            {
                // Shutting down the send side first lets the peer see an orderly end; the
                // exception is ignored when the peer has already gone.
                l_UserToken.Socket.Shutdown(SocketShutdown.Send);
            }
            catch (Exception)
            {
                // throws if client process has already closed
            }
            if (null != FunCallBackConnectClose)
            {
                // The close callback runs before the fields are reset, so it still sees m_Id,
                // m_Port and the socket of the ending connection.
                FunCallBackConnectClose(l_UserToken);
            }
            l_UserToken.m_Id = 0;
            l_UserToken.m_bReseive = new byte[0];
            l_UserToken.m_Port = 0;
            l_UserToken.m_bSendBusy = false;
            lock (l_UserToken.m_queueSend)
            {
                if (0 < l_UserToken.m_queueSend.Count)
                {
                    // Queued messages are dropped without their end-of-send callbacks.
                    l_UserToken.m_queueSend.Clear();
                }
            }
            l_UserToken.m_oSendCache = null;
            l_UserToken.Socket.Close();
            // Blocks this completion thread for one second, so a closed slot becomes reusable no
            // sooner than a second after the close.
            Thread.Sleep(1000);
            // decrement the counter keeping track of the total number of clients connected to the server 
            Interlocked.Decrement(ref m_numConnectedSockets);
            // Only the receive args goes back to the pool; it still carries this token and,
            // through it, the paired send args.
            m_readWritePool.Push(e);
            // The permit is released after the push, so a new accept that passes WaitOne always
            // finds this token in the pool.
            m_maxNumberAcceptedClients.Release();
        }

        /// <summary>
        /// 停止监听
        /// </summary>
        public static void FunStopListen()
        {
            lock (m_listenSocketPool)
            {
                foreach (Socket l_listenSocketTemp in m_listenSocketPool.Values)
                {
                    // Entries are not removed here; each is removed in FunListenCloseExe once that
                    // port's pending accept fails.
                    l_listenSocketTemp.Close();
                }
            }
        }

        /// <summary>
        /// 停止监听
        /// </summary>
        /// <param name="p_Port"></param>
        public static void FunStopListen(int p_Port)
        {
            lock (m_listenSocketPool)
            {
                // An unknown port is ignored.
                if(m_listenSocketPool.ContainsKey(p_Port))
                {
                    m_listenSocketPool[p_Port].Close();
                }
            }
        }

        /// <summary>
        /// 异步发送
        /// </summary>
        /// <param name="p_Token"></param>
        /// <param name="p_Buffer"></param>
        /// <param name="p_Offset"></param>
        /// <param name="p_Len"></param>
        /// <param name="p_FunCallBackSendEnd"></param>
        /// <param name="p_Custom"></param>
        public static void FunSend(AsyncUserToken p_Token, 
                                  byte[] p_Buffer, 
                                  int p_Offset, 
                                  int p_Len,                  
                                  CSendCache.CallBackSendEnd p_FunCallBackSendEnd,
                                  object p_Custom)
        {
            CSendCache l_SendCache = new CSendCache();
            if (null != p_FunCallBackSendEnd)
            {    
                l_SendCache.FunCallBackSendEnd += p_FunCallBackSendEnd;           
                // The custom object is stored only when a callback is given, since only the
                // callback can read it back.
                l_SendCache.m_oCustom = p_Custom;
            }
            l_SendCache.m_Buffer = new byte[p_Len];
            // The copy makes the message independent of the caller's array, so the caller may
            // reuse it right away. For example, a 10-byte buffer with offset 2 and length 4 copies
            // bytes 2 to 5 into a new 4-byte array; Array.Copy throws if the range falls outside
            // p_Buffer.
            Array.Copy(p_Buffer, p_Offset, l_SendCache.m_Buffer, 0, p_Len);
            
            CObleRen.FunSend(p_Token, l_SendCache);
        }

        /// <summary>
        /// 异步发送
        /// </summary>
        /// <param name="p_Token"></param>
        /// <param name="p_SendCache"></param>
        private static void FunSend(AsyncUserToken p_Token,
                                    CSendCache p_SendCache)//发送信息队列,只负责添加，每次发送时都只发送队列头部那一条
        {
            bool l_bSignal = false;
            p_SendCache.m_Token = p_Token;
            lock (p_Token.m_queueSend)
            {
                // While a send is in flight the message waits in the queue; otherwise this call
                // claims the busy flag and sends outside the lock.
                if (true == p_Token.m_bSendBusy)
                {
                    //压栈数据，当发送空闲发送
                    p_Token.m_queueSend.Enqueue(p_SendCache);                    
                    l_bSignal = true;
                }
                else
                {
                    p_Token.m_bSendBusy = true;
                }
            }
            if(true != l_bSignal)
            {
                bool l_bWillRaiseEvent;
                // Setting the buffer outside the lock is possible because whoever holds the busy
                // flag is the only one using the send args.
                p_Token.m_SocketAsyncEventArgsSend.SetBuffer(p_SendCache.m_Buffer, 0, p_SendCache.m_Buffer.Length);
                p_Token.m_oSendCache = p_SendCache;
                try
                {
                    l_bWillRaiseEvent = p_Token.Socket.SendAsync(p_Token.m_SocketAsyncEventArgsSend);
                }
                catch (Exception)
                {
                    // The send never started, so the busy flag is cleared; else every later send
                    // would only queue.
                    p_Token.m_bSendBusy = false;
                    throw;
                }

                if (false == l_bWillRaiseEvent)
                {
                    if (null != p_SendCache.FunCallBackSendEnd)
                    {
                        //发送成功压入发送队列并发送
                        p_SendCache.m_iResult = 2;
                        // 以下Item值发送极少出错，如果有引用赋值
                        // 必须对Item值进行保存
                        ThreadPool.QueueUserWorkItem(new WaitCallback(FunSendCallBackThread), p_SendCache);
                    }
                    // A synchronous completion raises no event, so the queue is drained here
                    // instead of in ProcessSend.
                    FunSendContinue(p_Token);
                }
            }
        }

        /// <summary>
        /// Either takes the next queued message or clears the busy flag, and recurses once for each
        /// send that completes synchronously.
        /// </summary>
        public static void FunSendContinue(AsyncUserToken p_Token)
        {
            CSendCache l_SendCacheTemp = null;
            bool l_bSignal = false;
            lock (p_Token.m_queueSend)
            {
                if (0 < p_Token.m_queueSend.Count)
                {
                    l_SendCacheTemp = p_Token.m_queueSend.Dequeue();
                    l_bSignal = true;
                }
                else
                {
                    p_Token.m_bSendBusy = false;
                }
            }
            if (true == l_bSignal)
            {
                bool l_bWillRaiseEvent;
                p_Token.m_SocketAsyncEventArgsSend.SetBuffer(l_SendCacheTemp.m_Buffer, 0, l_SendCacheTemp.m_Buffer.Length);
                p_Token.m_oSendCache = l_SendCacheTemp;
                try
                {
                    l_bWillRaiseEvent = p_Token.Socket.SendAsync(p_Token.m_SocketAsyncEventArgsSend);
                }
                catch (Exception)
                {
                    // The send never started, so the busy flag is cleared; else every later send
                    // would only queue.
                    p_Token.m_bSendBusy = false;
                    throw;
                }

                if (false == l_bWillRaiseEvent)
                {
                    if (null != l_SendCacheTemp.FunCallBackSendEnd)
                    {
                        //发送成功压入发送队列并发送
                        l_SendCacheTemp.m_iResult = 2;
                        // 以下Item值发送极少出错，如果有引用赋值
                        // 必须对Item值进行保存
                        ThreadPool.QueueUserWorkItem(new WaitCallback(FunSendCallBackThread), l_SendCacheTemp);
                    }
                    FunSendContinue(p_Token);
                }
            }
        }

        /// <summary>
        /// 发送回调线程
        /// </summary>
        /// <param name="p_Object"></param>
        private static void FunSendCallBackThread(object p_Object)
        {
            CSendCache l_SendCache = (CSendCache)p_Object;
            // Runs on a thread-pool thread so user code never holds up the socket completion
            // thread; it is only queued when FunCallBackSendEnd is non-null.
            l_SendCache.FunCallBackSendEnd(l_SendCache);
        }
    }
}
