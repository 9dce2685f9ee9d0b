// Stand-in for the legacy agent's servers: the worker node's Socket.IO endpoint (sio.js), plus a
// control route to send a command to a connected agent:
//   POST /rm-invoke {"method":"GetServiceInfo","args":[]}  -> the agent's rm-invoke:response
// Listens on 127.0.0.1:$PORT (default 5080).
const http = require('http');
const sio = require('./sio');

const routes = {
  'POST /rm-invoke': (body) => sio.invoke(body),
};

const server = http.createServer((req, res) => {
  const route = routes[`${req.method} ${req.url.split('?')[0]}`];
  if (!route) { res.writeHead(404); res.end(); return; }
  let text = '';
  req.on('data', (c) => { text += c; });
  req.on('end', async () => {
    try {
      const result = await route(text ? JSON.parse(text) : {}, req);
      res.writeHead(200, { 'Content-Type': 'application/json' });
      res.end(JSON.stringify(result));
    } catch (e) {
      res.writeHead(502, { 'Content-Type': 'application/json' });
      res.end(JSON.stringify({ Error: true, ErrorText: e.message }));
    }
  });
});

sio.attach(server);
const port = Number(process.env.PORT || 5080);
server.listen(port, '127.0.0.1', () => console.log(`listening on http://127.0.0.1:${server.address().port}`));
