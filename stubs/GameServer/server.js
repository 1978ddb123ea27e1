// Game server stand-in: answers the calls of the game client (src/) over HTTP and Socket.IO from a small
// in-memory world seeded by world.json (logic in world.js). It is not the game's server and checks no apikey.
//
// Start:  npm install && node server.js <port>      (or PORT=<port>; listens on 127.0.0.1 only)
//   POST /serverinfo.php  -> "http://127.0.0.1:<port>/api,http://127.0.0.1:<port>/time,http://127.0.0.1:<port>/socket.io/"
//   POST /time            -> server time in milliseconds (bare number)
//   POST /api             form fields module, action, userkey, [pull], ...: a plain call answers one JSON object
//                         ({success:false, errorcode} on error), a pull answers an array of packages {action: ...}
//                         whose "response" entry is the answer and the rest are pushes
//   Socket.IO             emit "filter" {userkey, mapid, fractionid, language} -> "filterReceived";
//                         pushes arrive as "receive" with an array of packages
// Admin (same port):
//   GET  /admin/state     JSON dump of the world (accounts, bases, fleets, chat, mapends, online userids, ...)
//   POST /admin           JSON body, one op:
//     {"op":"ban","userid":1[,"value":false]}   ban (Ban push) or unban
//     {"op":"remove","userid":2}                RemoveUser push; the player's fleets and main bases go, other bases turn neutral
//     {"op":"offline","userid":2}               Offline push to the map
//     {"op":"mapend"[,"winnerFraction":1][,"newMapId":2]}   MapEnd to each player, MapScore; map.Enter then answers the new map id
//     {"op":"config","key":"MAINTENANCE_DATE_END","value":"1999999999"}   set a config entry, Config push to everyone
//     {"op":"user","userid":1,"set":{"maxbases":1}}                       set account fields (league, maxbases, password, ...), UserData push
//     {"op":"resources","userid":1,"resources":{"diamonds":0}}            set resources, resources push
//     {"op":"push","filter":{"userkey"|"userid"|"mapid"|"fractionid"|"all":...},"packages":[{"action":...}]}
//     {"op":"reset"}                            reload world.json
'use strict';
const http = require('http');
const path = require('path');
const { Server } = require('socket.io');
const createWorld = require('./world');

const port = +(process.argv[2] || process.env.PORT || 8080);
const self = 'http://127.0.0.1:' + port;

const sockets = new Set();
const filters = () => [...sockets].map(s => s.data.filter && { s, f: s.data.filter }).filter(Boolean);
const same = (a, b) => String(a) === String(b);
const net = {
	push(t, packages) {
		if (!packages.length) return;
		for (const { s, f } of filters()) {
			if (t.userkey !== undefined && !same(f.userkey, t.userkey)) continue;
			if (t.mapid !== undefined && !same(f.mapid, t.mapid)) continue;
			if (t.fractionid !== undefined && !same(f.fractionid, t.fractionid)) continue;
			if (t.exceptKey !== undefined && same(f.userkey, t.exceptKey)) continue;
			s.emit('receive', packages);
		}
	},
	online: key => filters().some(x => same(x.f.userkey, key)),
};
const world = createWorld(path.join(__dirname, 'world.json'), net);

// form fields as urlencoded, multipart or JSON
function parseBody(type, text) {
	if (/^\s*\{/.test(text)) {
		const o = JSON.parse(text), out = {};
		for (const k in o) out[k] = typeof o[k] === 'string' ? o[k] : JSON.stringify(o[k]);
		return out;
	}
	const m = /boundary=(?:"([^"]+)"|([^;]+))/i.exec(type || '');
	if (!m) return Object.fromEntries(new URLSearchParams(text));
	const out = {};
	for (const part of text.split('--' + (m[1] || m[2]))) {
		const i = part.indexOf('\r\n\r\n');
		const name = i < 0 ? null : /name="?([^";\r\n]+)"?/i.exec(part.slice(0, i));
		if (name) out[name[1]] = part.slice(i + 4).replace(/\r\n$/, '');
	}
	return out;
}

function send(res, status, body, type) {
	res.writeHead(status, { 'Content-Type': type || 'application/json; charset=utf-8', 'Access-Control-Allow-Origin': '*' });
	res.end(typeof body === 'string' ? body : JSON.stringify(body));
}

const server = http.createServer((req, res) => {
	const chunks = [];
	req.on('data', c => chunks.push(c));
	req.on('end', () => {
		const url = new URL(req.url, self);
		const text = Buffer.concat(chunks).toString('utf8');
		try {
			switch (url.pathname) {
				case '/serverinfo.php':
					return send(res, 200, self + '/api,' + self + '/time,' + self + '/socket.io/', 'text/plain');
				case '/time':
					return send(res, 200, String(Date.now()), 'text/plain');
				case '/api': {
					const p = Object.assign(Object.fromEntries(url.searchParams), parseBody(req.headers['content-type'], text));
					const [body, delay] = world.call(p);
					if (process.env.GAMESERVER_LOG) console.log(p.module + '.' + p.action, JSON.stringify(body).slice(0, 200));
					return delay ? setTimeout(() => send(res, 200, body), delay) : send(res, 200, body);
				}
				case '/admin/state':
					return send(res, 200, world.state());
				case '/admin':
					return send(res, 200, world.admin(JSON.parse(text || '{}')) || {});
			}
			send(res, 404, { error: 'not found' });
		} catch (e) {
			send(res, 400, e && e.errorcode ? { success: false, errorcode: e.errorcode } : { error: String(e && e.stack || e) });
		}
	});
});

// any namespace is taken, e.g. "/socket.io/" when a client reads the URL's path as one
function connection(s) {
	sockets.add(s);
	s.on('filter', data => {
		try {
			// values kept as text: a long numeric userkey would lose digits as a JSON number
			if (typeof data === 'string') data = JSON.parse(data.replace(/("\s*:\s*)(-?[\d.eE+-]+)(?=\s*[,}])/g, '$1"$2"'));
		} catch (e) {
			data = {};
		}
		s.data.filter = data || {};
		s.emit('filterReceived');
	});
	s.on('disconnect', () => {
		sockets.delete(s);
		const f = s.data.filter;
		if (f) world.disconnected(f);
	});
}
const io = new Server(server, { cors: { origin: '*' } });
io.on('connection', connection);
io.of(/^\/.+$/).on('connection', connection);

setInterval(world.tick, 100);
server.listen(port, '127.0.0.1', () => console.log('GameServer listening on ' + self));
