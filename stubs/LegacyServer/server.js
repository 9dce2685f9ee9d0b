// Stand-in for the legacy agent's servers: the worker node's Socket.IO endpoint (sio.js), plus a
// control route to send a command to a connected agent:
//   POST /rm-invoke {"method":"GetServiceInfo","args":[]}  -> the agent's rm-invoke:response
// and the cloud API / settings service routes of api.js.
// Listens on 127.0.0.1:$PORT (default 5080).
const http = require('http');
const sio = require('./sio');
const api = require('./api');

const routes = {
  'POST /rm-invoke': (body) => sio.invoke(body),
};

const server = http.createServer((req, res) => {
  const url = new URL(req.url, 'http://127.0.0.1');
  const own = routes[`${req.method} ${url.pathname}`];
  const route = own ? (r) => own(r.raw.length ? JSON.parse(r.raw.toString()) : {}, r) : api.find(req.method, url.pathname);
  if (!route) { console.log(`404 ${req.method} ${req.url}`); res.writeHead(404); res.end(); return; }
  const chunks = [];
  req.on('data', (c) => { chunks.push(c); });
  req.on('end', async () => {
    try {
      req.raw = Buffer.concat(chunks);
      req.query = url.searchParams;
      const result = await route(req);
      const raw = Buffer.isBuffer(result);
      res.writeHead(200, { 'Content-Type': raw ? 'application/octet-stream' : 'application/json' });
      res.end(raw ? result : JSON.stringify(result));
    } catch (e) {
      res.writeHead(502, { 'Content-Type': 'application/json' });
      res.end(JSON.stringify({ Error: true, ErrorText: e.message }));
    }
  });
});

sio.attach(server);
const port = Number(process.env.PORT || 5080);
server.listen(port, '127.0.0.1', () => console.log(`listening on http://127.0.0.1:${server.address().port}`));
