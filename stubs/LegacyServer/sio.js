// Stand-in for the worker node's Socket.IO endpoint (Socket.IO 2.x, the protocol of the agent's
// SocketIoClientDotNet client). Agents connect with query providerId, hardwareId, session_id;
// invoke() sends rm-invoke {method, args, channel, callId, profiles} to one agent and resolves
// with its rm-invoke:response.
const socketIo = require('socket.io');

const agents = new Map(); // hardwareId -> socket
const pending = new Map(); // callId -> resolve
let nextCallId = 1;

function attach(server) {
  const io = socketIo(server);
  io.on('connection', (socket) => {
    const q = socket.handshake.query;
    agents.set(q.hardwareId, socket);
    console.log(`agent connected: hardwareId=${q.hardwareId} providerId=${q.providerId} session_id=${q.session_id}`);
    socket.on('rm-invoke:response', (data) => {
      console.log('rm-invoke:response ' + JSON.stringify(data));
      const done = pending.get(String(data && data.callId));
      if (done) done(data);
    });
    socket.on('disconnect', (reason) => {
      if (agents.get(q.hardwareId) === socket) agents.delete(q.hardwareId);
      console.log(`agent disconnected: hardwareId=${q.hardwareId} (${reason})`);
    });
  });
  return io;
}

// body: {hardwareId (optional when one agent is connected), method, args[], channel, profiles}
function invoke(body, timeoutMs = 60000) {
  const socket = body.hardwareId ? agents.get(body.hardwareId) : agents.values().next().value;
  if (!socket) return Promise.reject(new Error('agent not connected'));
  const callId = String(nextCallId++);
  const msg = { method: body.method, args: body.args || [], channel: body.channel || callId, callId, profiles: body.profiles };
  console.log('rm-invoke ' + JSON.stringify(msg));
  return new Promise((resolve, reject) => {
    const timer = setTimeout(() => { pending.delete(callId); reject(new Error('no rm-invoke:response')); }, timeoutMs);
    pending.set(callId, (data) => { clearTimeout(timer); pending.delete(callId); resolve(data); });
    socket.emit('rm-invoke', msg);
  });
}

module.exports = { attach, invoke, agents };
