// Game server stand-in: the in-memory world (seeded from world.json), the API calls the game client makes,
// the timers (tasks, moves, battles, respawns) and the operator's admin ops. Transport is in server.js.
'use strict';
const fs = require('fs');

const clone = o => JSON.parse(JSON.stringify(o));
const now = () => Date.now();
const fail = code => { throw { errorcode: code }; };
const dist = (a, b) => Math.hypot(a.x - b.x, a.y - b.y);

// net: { push(target, packages), online(userkey) } where target is { userkey | mapid [, fractionid] [, exceptKey] | all }
module.exports = function createWorld(seedFile, net) {
	let w;
	const next = kind => ++w.ids[kind];

	function reset() {
		const s = JSON.parse(fs.readFileSync(seedFile, 'utf8'));
		w = { config: s.config, dictionary: s.dictionary, map: s.map, mapobjectdata: s.mapobjectdata, unitdata: s.unitdata, weapon: s.weapon,
			buildingtypes: s.buildingtypes, productions: s.productions, premium: s.premium, quests: s.quests, newplayer: s.newplayer,
			objects: s.mapobjects, accounts: [], bases: [], fleets: [], chat: [], mapends: [], attacks: {}, later: [], spawn: 0,
			ids: { account: 0, base: 0, building: 0, weapon: 0, fleet: 0, unit: 0, task: 0, premium: 0 } };
		const maxId = (kind, list) => { for (const o of list) w.ids[kind] = Math.max(w.ids[kind], o.id); };
		maxId('account', s.accounts);
		maxId('base', s.bases);
		maxId('fleet', s.fleets);
		for (const b of s.bases) { maxId('building', b.buildings); for (const bd of b.buildings) maxId('weapon', bd.weapons || []); }
		for (const f of s.fleets) maxId('unit', f.units);
		for (const a of s.accounts) { maxId('premium', a.premium); w.accounts.push(Object.assign({ banned: false }, a)); }
		for (const b of s.bases) w.bases.push(makeBase(b));
		for (const f of s.fleets) w.fleets.push(makeFleet(f));
	}

	// ---------- model ----------
	function makeBase(b) {
		return { id: b.id, userid: b.userid, fractionid: b.fractionid, x: b.x, y: b.y, appearance: b.appearance, type: b.type,
			buildings: b.buildings.map(bd => Object.assign(clone(w.buildingtypes[bd.name] || {}), { id: bd.id, name: bd.name, step: bd.step || 1, tasks: [],
				weapons: bd.weapons && bd.weapons.map(x => Object.assign(clone(w.weapon), { id: x.id, location: x.location, health: w.weapon.maxhealth, deadtime: 0 })) })) };
	}
	function makeUnit(u, slot) {
		const d = w.unitdata[u.unitdataid];
		return Object.assign(clone(d), { id: u.id, unitdataid: u.unitdataid, health: d.maxhealth, state: 'idle',
			x: u.x !== undefined ? u.x : ((slot % 3) - 1) * 5, y: u.y !== undefined ? u.y : -Math.floor(slot / 3) * 5 });
	}
	function makeFleet(f) {
		const acc = account(f.userid);
		return { id: f.id, userid: f.userid, fractionid: f.fractionid || (acc ? acc.fractionid : 0), homebaseid: f.homebaseid, x: f.x, y: f.y,
			targetX: 0, targetY: 0, movecosts: f.movecosts || { oil: 1 }, viewRange: f.viewRange || 50, units: f.units.map(makeUnit), path: null, pending: null };
	}
	const account = id => w.accounts.find(a => a.id === id);
	const byKey = key => key ? w.accounts.find(a => a.userkey === key) : undefined;
	const fleet = id => w.fleets.find(f => f.id === +id);
	const base = id => w.bases.find(b => b.id === +id);
	const username = id => { const a = account(id); return a ? a.username : ''; };
	function building(id) {
		for (const b of w.bases) for (const bd of b.buildings) if (bd.id === +id) return { base: b, bd };
	}
	// battle items: 'u' units in fleets, 'b' building weapons in bases
	function item(t, id) {
		if (t === 'u') { for (const f of w.fleets) { const u = f.units.find(x => x.id === +id); if (u) return { o: u, fractionid: f.fractionid, userid: f.userid, fleet: f }; } }
		else for (const b of w.bases) for (const bd of b.buildings) for (const x of bd.weapons || []) if (x.id === +id) return { o: x, fractionid: b.fractionid, userid: b.userid, base: b };
	}

	// ---------- packages ----------
	const resources = acc => Object.assign({ action: 'resources' }, acc.resources);
	const radius = f => 6 + 5 * Math.floor(Math.max(0, f.units.length - 1) / 3);
	function baseOut(b) {
		const t = now();
		return { action: 'base', id: b.id, userid: b.userid, fractionid: b.fractionid, username: username(b.userid),
			baselocation: { x: b.x, y: b.y, appearance: b.appearance, type: b.type },
			buildings: b.buildings.map(bd => Object.assign({}, bd, { tasks: bd.tasks.map(k => ({ id: k.id, type: k.type, left: Math.max(0, (k.end - t) / 1000) })) })) };
	}
	function unitOut(u) {
		const o = Object.assign({}, u);
		delete o.unitdataid;
		return o;
	}
	function fleetOut(f) {
		settle(f);
		return { action: 'fleet', id: f.id, homebaseid: f.homebaseid, userid: f.userid, fractionid: f.fractionid, username: username(f.userid),
			x: f.x, y: f.y, targetX: f.targetX, targetY: f.targetY, movecosts: f.movecosts, radius: radius(f), viewRange: f.viewRange,
			waypoints: f.path ? f.path.map(p => ({ x: p.x, y: p.y, date: p.t })) : [], units: f.units.map(unitOut) };
	}
	function userData(acc) {
		return { action: 'UserData',
			user: { id: acc.id, username: acc.username, email: acc.email || '', mapid: acc.mapid, externalRegistered: acc.signed ? 'true' : 'false' },
			home: { League: acc.league, Map: w.map.name, StartMap: w.map.start, MapScore: acc.battlepoints + acc.basepoints, TotalScore: acc.totalscore, WonMaps: acc.wonmaps, LooseMaps: acc.loosemaps },
			mapdata: { id: acc.id, battlepoints: acc.battlepoints, basepoints: acc.basepoints, mapid: acc.mapid, maxbases: acc.maxbases, userid: acc.id, fractionid: acc.fractionid } };
	}
	const userPremium = acc => ({ action: 'UserPremium', features: acc.premium });
	const mapScore = () => ({ action: 'MapScore', fractions: w.map.fractions.map(f => ({ fractionid: f.fractionid, battlescore: f.battlescore })) });
	const mapObjects = () => ({ action: 'MapObjects', objects: w.objects.map(o => Object.assign({}, o, { mapobjectdata: w.mapobjectdata[o.mapobjectdataid] })) });
	function questIds(acc) {
		// the client reads the ids as the values of this package
		const p = { action: 'UserQuestsIds' };
		acc.quests.forEach((id, i) => { p[i] = id; });
		return p;
	}

	// ---------- push helpers ----------
	const toUser = (acc, packages) => acc && net.push({ userkey: acc.userkey }, packages);
	const toMap = (packages, except) => net.push({ mapid: w.map.id, exceptKey: except ? except.userkey : undefined }, packages);
	const later = (ms, fn) => w.later.push({ at: now() + ms, fn });

	// ---------- accounts ----------
	function createHome(acc) {
		const np = w.newplayer;
		const sp = w.map.spawns[w.spawn % w.map.spawns.length];
		const ring = Math.floor(w.spawn++ / w.map.spawns.length) * 25;
		const b = makeBase({ id: next('base'), userid: acc.id, fractionid: acc.fractionid, x: sp.x + ring, y: sp.y, appearance: 1, type: 'main',
			buildings: np.buildings.map(x => ({ id: next('building'), name: x.name, step: x.step, weapons: x.weapons && x.weapons.map(l => ({ id: next('weapon'), location: l })) })) });
		const f = makeFleet({ id: next('fleet'), userid: acc.id, homebaseid: b.id, x: b.x + 30, y: b.y, units: np.units.map(u => ({ id: next('unit'), unitdataid: u })) });
		w.bases.push(b);
		w.fleets.push(f);
		toMap([baseOut(b), fleetOut(f)], acc);
	}
	function createAccount(username, email, password, userkey, signed) {
		const np = w.newplayer;
		const other = byKey(userkey);
		if (other) other.userkey = 'key-' + Math.random().toString(36).slice(2);
		const count = fr => w.accounts.filter(a => a.fractionid === fr.fractionid).length;
		const fraction = w.map.fractions.reduce((a, b) => count(b) < count(a) ? b : a);
		const acc = { id: next('account'), username, email, password, hash: 'hash' + Math.random().toString(36).slice(2), userkey, signed, banned: false,
			mapid: w.map.id, fractionid: fraction.fractionid, league: np.league, wonmaps: 0, loosemaps: 0, totalscore: 0, battlepoints: 0, basepoints: 0,
			maxbases: np.maxbases, resources: clone(np.resources), premium: [], quests: clone(np.quests) };
		w.accounts.push(acc);
		createHome(acc);
		return acc;
	}
	const validName = n => typeof n === 'string' && /^[A-Za-z0-9_\-]{3,20}$/.test(n);
	const validEmail = e => typeof e === 'string' && /^[^@\s]+@[^@\s]+\.[^@\s]+$/.test(e);
	const nameTaken = n => w.accounts.some(a => a.username.toLowerCase() === String(n).toLowerCase());
	const emailTaken = (e, except) => w.accounts.some(a => a !== except && a.email && a.email.toLowerCase() === String(e).toLowerCase());

	// ---------- tasks ----------
	function pay(acc, costs) {
		for (const k in costs) if ((acc.resources[k] || 0) < costs[k]) fail('NOT_ENOUGH_RESOURCES');
		for (const k in costs) acc.resources[k] -= costs[k];
	}
	const running = (b, type) => b.buildings.some(bd => bd.tasks.some(t => t.type === type));
	function ownBuilding(p, acc) {
		const r = building(p.buildingid) || fail('NOT_FOUND');
		if (r.base.userid !== acc.id) fail('NOT_OWNER');
		return r;
	}
	function startTask(acc, r, type, seconds, extra) {
		r.bd.tasks.push(Object.assign({ id: next('task'), type, end: now() + seconds * 1000 }, extra));
		const b = baseOut(r.base);
		toMap([b], acc);
		return { packages: [b, resources(acc)] };
	}
	function finishTask(b, bd, t) {
		bd.tasks.splice(bd.tasks.indexOf(t), 1);
		const acc = account(b.userid);
		if (t.type === 'build') {
			bd.step++;
			for (const k in bd.increaseCosts || {}) bd.increaseCosts[k] = Math.round(bd.increaseCosts[k] * 1.5);
		}
		toMap([baseOut(b)]);
		if (!acc) return;
		for (const k in t.gain || {}) acc.resources[k] = (acc.resources[k] || 0) + t.gain[k];
		if (t.gain) toUser(acc, [resources(acc)]);
		if (t.type === 'production') spawnUnit(acc, b, w.productions.find(x => x.id === t.refid));
	}
	function spawnUnit(acc, b, prod) {
		let f = w.fleets.find(x => x.userid === acc.id && x.homebaseid === b.id) || w.fleets.find(x => x.userid === acc.id);
		const u = { id: next('unit'), unitdataid: prod.unitdataid };
		if (!f) {
			f = makeFleet({ id: next('fleet'), userid: acc.id, homebaseid: b.id, x: b.x + +w.config.BASE_GATEX, y: b.y + +w.config.BASE_GATEY - 10, units: [u] });
			w.fleets.push(f);
			return toMap([fleetOut(f)]);
		}
		const unit = makeUnit(u, f.units.length);
		f.units.push(unit);
		toMap([{ action: 'UnitSpawn', id: f.id, baseid: b.id, unit: unitOut(unit), radius: radius(f) }]);
	}

	// ---------- movement ----------
	const speed = f => Math.max(1, ...f.units.map(u => u.speed)); // ms per map unit, the slowest unit leads
	// the fleet's place follows its path: path = [{x, y, t(ms)}], the first point is where and when the move started
	function settle(f) {
		if (!f.path) return;
		const t = now(), p = f.path, last = p[p.length - 1];
		if (t >= last.t) { f.x = last.x; f.y = last.y; f.path = null; return; }
		let i = 1;
		while (p[i].t < t) i++;
		const a = p[i - 1], b = p[i], k = b.t > a.t ? Math.max(0, (t - a.t) / (b.t - a.t)) : 1;
		f.x = a.x + (b.x - a.x) * k;
		f.y = a.y + (b.y - a.y) * k;
	}
	function walk(f, from, points) {
		const out = [];
		let prev = from;
		for (const q of points) {
			const p = { x: +q[0], y: +q[1], t: 0 };
			p.t = Math.round(prev.t + dist(prev, p) * speed(f));
			out.push(p);
			prev = p;
		}
		return out;
	}
	function clearAttacks(f) {
		for (const u of f.units) delete w.attacks['u' + u.id];
	}

	// ---------- battle ----------
	function addAttack(at, aid, dt, did) {
		const a = item(at, aid), d = item(dt, did);
		if (!a || !d || a.o.health <= 0 || d.o.health <= 0 || a.fractionid === d.fractionid || at === dt && at === 'b') return;
		const old = w.attacks[at + aid];
		w.attacks[at + aid] = { at, aid: +aid, dt, did: +did, next: old ? old.next : 0 };
	}
	function pairs(s, at, dt) {
		const v = String(s || '').split(',').filter(x => x !== '');
		for (let i = 0; i + 1 < v.length; i += 2) addAttack(at, v[i], dt, v[i + 1]);
	}
	function battleTick(t) {
		const hits = {}, lost = [], killU = [], killB = [];
		for (const k of Object.keys(w.attacks)) {
			const a = w.attacks[k], A = item(a.at, a.aid), D = item(a.dt, a.did);
			if (!A || !D || A.o.health <= 0 || D.o.health <= 0 || A.fractionid === D.fractionid) { delete w.attacks[k]; continue; }
			if (t < a.next) continue;
			a.next = t + A.o.hitFrequency;
			const dmg = Math.min(D.o.health, A.o.attackPower);
			D.o.health -= dmg;
			const acc = account(A.userid), fr = w.map.fractions.find(x => x.fractionid === A.fractionid);
			if (acc) acc.battlepoints += dmg;
			if (fr) fr.battlescore += dmg;
			const h = hits[a.dt + a.did] || (hits[a.dt + a.did] = { i: a.did, t: a.dt, ab: [], au: [] });
			(a.at === 'b' ? h.ab : h.au).push(a.aid, 1);
			// a defender without a target of its own fights back
			if (D.o.health > 0 && !w.attacks[a.dt + a.did]) addAttack(a.dt, a.did, a.at, a.aid);
		}
		const damages = Object.values(hits);
		if (!damages.length) return;
		for (const h of damages) {
			const D = item(h.t, h.i);
			h.h = D.o.health;
			if (!h.ab.length) delete h.ab;
			if (!h.au.length) delete h.au;
			if (D.o.health > 0) continue;
			for (const k of Object.keys(w.attacks)) {
				const a = w.attacks[k];
				if (a.dt === h.t && a.did === h.i) { delete w.attacks[k]; lost.push({ action: a.at === 'u' ? 'UnitTargetLost' : 'BuildingTargetLost', id: a.aid }); }
			}
			delete w.attacks[h.t + h.i];
			if (h.t === 'u') {
				killU.push(h.i);
				D.fleet.units.splice(D.fleet.units.indexOf(D.o), 1);
				if (!D.fleet.units.length) w.fleets.splice(w.fleets.indexOf(D.fleet), 1);
			} else {
				killB.push(h.i);
				D.o.deadtime = Math.round(t / 1000 + D.o.respawnduration);
			}
		}
		const out = [{ action: 'Battle', damages }];
		if (killU.length) out.push({ action: 'KillUnits', ids: killU });
		if (killB.length) out.push({ action: 'KillBuildingWeapons', ids: killB });
		if (killU.length || killB.length) out.push(mapScore());
		toMap(out.concat(lost));
	}

	function tick() {
		const t = now();
		for (const b of w.bases) for (const bd of b.buildings) {
			for (const k of bd.tasks.slice()) if (k.end <= t) finishTask(b, bd, k);
			for (const x of bd.weapons || []) if (x.health <= 0 && x.deadtime && x.deadtime * 1000 <= t) {
				x.health = x.maxhealth;
				x.deadtime = 0;
				toMap([{ action: 'respawn', id: x.id }]);
			}
		}
		battleTick(t);
		for (const j of w.later.filter(j => j.at <= t)) { w.later.splice(w.later.indexOf(j), 1); j.fn(); }
	}

	// ---------- API: module.action -> fn(params, account) returning { response, packages } ----------
	const need = acc => acc || fail('USER_NOT_FOUND');
	const api = {
		'game.Startup': (p, acc) => ({ packages: [{ action: 'Config', entries: w.config }, { action: 'Dictionary', entries: w.dictionary }]
			.concat(acc ? [{ action: 'Game', mapid: acc.mapid }] : []) }),
		'game.Enter': (p, acc) => {
			need(acc).mapid = w.map.id;
			if (!w.bases.some(b => b.userid === acc.id && b.type === 'main')) createHome(acc);
			const home = w.bases.find(b => b.userid === acc.id && b.type === 'main');
			const own = w.fleets.filter(f => f.userid === acc.id);
			if (own.length) toMap(own.map(fleetOut), acc); // others see the player's fleets again after an Offline
			return { packages: [userData(acc), { action: 'HomePosition', x: home.x, y: home.y }, { action: 'Premium', features: w.premium }, userPremium(acc),
				resources(acc), { action: 'Production', productions: w.productions }]
				.concat(w.bases.map(baseOut), w.fleets.map(fleetOut), [mapObjects(), mapScore(), questIds(acc)]) };
		},
		'map.Enter': (p, acc) => {
			need(acc).mapid = w.map.id;
			if (!w.bases.some(b => b.userid === acc.id && b.type === 'main')) createHome(acc);
			return { response: { mapid: w.map.id } };
		},
		'map.UpdateMapObjects': p => {
			let list;
			try { list = JSON.parse(p.json); } catch (e) { fail('INVALID_INPUT'); }
			w.objects = list.map((o, i) => {
				if (!w.mapobjectdata[o.mapobjectdataid]) w.mapobjectdata[o.mapobjectdataid] = { name: 'object' + o.mapobjectdataid, radius: 5, solid: true };
				return { id: i + 1, mapobjectdataid: o.mapobjectdataid, x: o.x, y: o.y, rotation: o.rotation || 0 };
			});
			toMap([mapObjects()]);
			return {};
		},
		'user.HashLogin': p => {
			const acc = w.accounts.find(a => p.hash && a.hash === p.hash) || fail('INVALID_HASH');
			return { response: { userkey: acc.userkey, mapid: acc.mapid } };
		},
		'user.Login': p => {
			const acc = w.accounts.find(a => a.email && p.email && a.email.toLowerCase() === p.email.toLowerCase() && a.password === p.password) || fail('WRONG_LOGIN');
			return { response: { userkey: acc.userkey, mapid: acc.mapid } };
		},
		'user.CheckRegisterInput': p => ({ response: { ValidUsername: validName(p.username), ValidEmail: validEmail(p.email),
			UsernameExists: nameTaken(p.username), EmailExists: !!p.email && emailTaken(p.email), UserkeyExists: !!byKey(p.userkey) } }),
		'user.Register': p => {
			if (!validName(p.username) || !validEmail(p.email)) fail('INVALID_INPUT');
			if (nameTaken(p.username)) fail('USERNAME_EXISTS');
			if (emailTaken(p.email)) fail('EMAIL_EXISTS');
			const acc = createAccount(p.username, p.email, 'pw' + Math.random().toString(36).slice(2, 8), p.userkey, true);
			return { response: { mapid: acc.mapid, userkey: acc.userkey } };
		},
		'user.CreateUser': p => {
			if (!validName(p.username)) fail('INVALID_INPUT');
			if (nameTaken(p.username)) fail('USERNAME_EXISTS');
			if (byKey(p.userkey)) fail('USERKEY_EXISTS');
			const acc = createAccount(p.username, '', null, p.userkey, false);
			return { response: { mapid: acc.mapid, userkey: acc.userkey } };
		},
		'user.ChangeLogin': (p, acc) => {
			need(acc);
			if (!validEmail(p.email) || String(p.newpassword || '').length < 2) fail('INVALID_INPUT');
			if (acc.password !== p.oldpassword) fail('WRONG_PASSWORD');
			if (emailTaken(p.email, acc)) fail('EMAIL_EXISTS');
			Object.assign(acc, { email: p.email, password: p.newpassword, signed: true });
			return { packages: [userData(acc)] };
		},
		'user.ConnectAccount': (p, acc) => {
			need(acc);
			if (!validEmail(p.email) || String(p.password || '').length < 2) fail('INVALID_INPUT');
			if (emailTaken(p.email, acc)) fail('EMAIL_EXISTS');
			Object.assign(acc, { email: p.email, password: p.password, signed: true });
			return { packages: [userData(acc)] };
		},
		'user.PushUserData': (p, acc) => ({ packages: [userData(need(acc))] }),
		'user.CheckBan': (p, acc) => ({ packages: acc && acc.banned ? [{ action: 'Ban', userid: acc.id }] : [] }),
		'building.Increase': (p, acc) => {
			const r = ownBuilding(p, need(acc));
			if (!r.bd.increaseCosts) fail('NOT_FOUND');
			if (running(r.base, 'build')) fail('TASK_RUNNING');
			pay(acc, r.bd.increaseCosts);
			return startTask(acc, r, 'build', r.bd.buildDuration || 3);
		},
		'building.Harvest': (p, acc) => {
			const r = ownBuilding(p, need(acc));
			if (!r.bd.harvestDuration) fail('NOT_FOUND');
			if (running(r.base, 'harvest')) fail('TASK_RUNNING');
			return startTask(acc, r, 'harvest', r.bd.harvestDuration, { gain: r.bd.harvestAmount });
		},
		'building.PremiumHarvest': (p, acc) => {
			const r = ownBuilding(p, need(acc));
			if (!r.bd.premiumHarvestCost) fail('NOT_FOUND');
			if (running(r.base, 'harvest')) fail('TASK_RUNNING');
			pay(acc, r.bd.premiumHarvestCost);
			return startTask(acc, r, 'harvest', r.bd.premiumHarvestDuration, { gain: r.bd.premiumHarvestAmount });
		},
		'building.Transfer': (p, acc) => {
			const r = ownBuilding(p, need(acc));
			if (!r.bd.transferAmount) fail('NOT_FOUND');
			pay(acc, { [r.bd.transferRes]: r.bd.transferAmount });
			return startTask(acc, r, 'transfer', r.bd.transferDuration || 3, { gain: { [r.bd.transferTarget]: r.bd.transferValue } });
		},
		'building.Produce': (p, acc) => {
			const r = ownBuilding(p, need(acc));
			const prod = w.productions.find(x => x.id === +p.refid);
			if (!prod || !(r.bd.production || []).includes(prod.id)) fail('NOT_FOUND');
			if (prod.premiumfeatureid > 0 && !acc.premium.some(x => x.premiumfeatureid === prod.premiumfeatureid)) fail('BLUEPRINT_MISSING');
			if (r.bd.step < prod.requiredStep) fail('STEP_TOO_LOW');
			if (running(r.base, 'production')) fail('TASK_RUNNING');
			pay(acc, prod.costs);
			return startTask(acc, r, 'production', prod.duration || 3, { refid: prod.id });
		},
		'premium.BuyFeature': (p, acc) => {
			const f = w.premium.find(x => x.id === +p.id) || fail('NOT_FOUND');
			pay(need(acc), f.costs);
			acc.premium.push({ id: next('premium'), buydate: Math.floor(now() / 1000), userid: acc.id, premiumfeatureid: f.id });
			return { packages: [userPremium(acc), resources(acc)] };
		},
		'fleet.SetMoveTarget': (p, acc) => {
			const f = fleet(p.id) || fail('NOT_FOUND');
			f.targetX = +p.x;
			f.targetY = +p.y;
			clearAttacks(f);
			return {};
		},
		'fleet.Path': (p, acc) => {
			const f = fleet(p.id) || fail('NOT_FOUND');
			let pts;
			try { pts = JSON.parse(p.path); } catch (e) { fail('INVALID_INPUT'); }
			settle(f);
			if (!f.path) { f.pending = pts; return { response: { RequireStart: true } }; }
			// already on the way: the path continues after the last waypoint
			const added = walk(f, f.path[f.path.length - 1], pts);
			f.path = f.path.concat(added);
			toMap([{ action: 'AddPath', id: f.id, waypoints: added.map(q => ({ x: q.x, y: q.y, date: q.t })) }]);
			return { response: { RequireStart: false } };
		},
		'fleet.StartMove': (p, acc) => {
			const f = fleet(p.id) || fail('NOT_FOUND');
			if (!f.pending) return {};
			settle(f);
			const date = +p.date || now(), start = { x: f.x, y: f.y, t: date };
			const pts = walk(f, start, f.pending);
			f.pending = null;
			f.path = [start].concat(pts);
			const owner = account(f.userid);
			if (owner && Object.keys(f.movecosts).every(k => (owner.resources[k] || 0) >= f.movecosts[k])) { pay(owner, f.movecosts); toUser(owner, [resources(owner)]); }
			toMap([{ action: 'PrepareMove', id: f.id, waypoints: pts.map(q => ({ x: q.x, y: q.y, delay: q.t - date })) }, { action: 'StartMove', id: f.id, date }]);
			return {};
		},
		'fleet.StopMove': (p, acc) => {
			const f = fleet(p.id) || fail('NOT_FOUND');
			settle(f);
			f.pending = null;
			f.targetX = f.targetY = 0;
			if (!f.path) return {};
			f.path = null;
			toMap([{ action: 'StopMove', id: f.id }]);
			return { delay: 50 }; // the push goes out before the answer
		},
		'battle.FleetAttackBuilding': p => {
			const f = fleet(p.id) || fail('NOT_FOUND');
			for (const u of f.units) addAttack('u', u.id, 'b', p.opponent);
			return {};
		},
		'battle.FleetAttackFleet': p => {
			const f = fleet(p.id) || fail('NOT_FOUND');
			for (const u of f.units) addAttack('u', u.id, 'u', p.opponent);
			return {};
		},
		'battle.Attack': p => {
			pairs(p.uu, 'u', 'u');
			pairs(p.ub, 'u', 'b');
			pairs(p.bu, 'b', 'u');
			return {};
		},
		'unit.ConvertBase': p => {
			const u = item('u', p.unitid) || fail('NOT_FOUND');
			const b = base(p.baseid) || fail('NOT_FOUND');
			if (b.type === 'main' || !u.o.canConvertBase) fail('INVALID_INPUT');
			u.fleet.units.splice(u.fleet.units.indexOf(u.o), 1);
			if (!u.fleet.units.length) w.fleets.splice(w.fleets.indexOf(u.fleet), 1);
			b.userid = u.userid;
			b.fractionid = u.fractionid;
			toMap([{ action: 'ConvertBase', id: u.o.id, baseid: b.id }]);
			later(6000, () => toMap([baseOut(b)]));
			return {};
		},
		'chat.PushMessage': (p, acc) => {
			const m = { action: 'chatmessage', userid: need(acc).id, username: acc.username, message: String(p.message || ''), time: Math.floor(now() / 1000) };
			w.chat.push(m);
			toMap([m]);
			return {};
		},
		'highscore.LoadHighscore': () => ({ raw: w.accounts.map(a => ({ username: a.username, league: a.league, map: w.map.name, mapscore: a.battlepoints + a.basepoints,
			wonmaps: a.wonmaps, loosemaps: a.loosemaps, totalScore: a.totalscore + a.battlepoints + a.basepoints, online: net.online(a.userkey) ? 'true' : 'false' }))
			.sort((a, b) => b.totalScore - a.totalScore) }),
		'quest.PushUserQuestsIds': (p, acc) => ({ packages: [questIds(need(acc))] }),
		'quest.PushQuest': (p, acc) => {
			const q = w.quests.find(x => x.id === +p.id);
			return { packages: q && acc && acc.quests.includes(q.id) ? [Object.assign({ action: 'quest' }, q)] : [] };
		},
		'quest.Message': (p, acc) => {
			const id = +p.questid;
			if (!need(acc).quests.includes(id)) fail('NOT_FOUND');
			const data = Object.assign({}, p);
			for (const k of ['module', 'action', 'userkey', 'apikey', 'pull', 'questid', 'behavior']) delete data[k];
			acc.quests = acc.quests.filter(x => x !== id);
			return { packages: [{ action: 'QuestMessage', id, module: p.behavior, data }, { action: 'CompleteQuest', id }] };
		},
		'test.SimpleCall': p => ({ response: { message: p.value } }),
		'test.Pull': p => ({ packages: [{ action: 'PullTestTestAction', message: p.value }] }),
		'test.PullUserData': (p, acc) => ({ packages: acc ? [userData(acc)] : [] }),
		'test.Pushback': p => {
			net.push({ userkey: p.userkey }, [{ action: 'PushbackTestAction', message: p.value }]);
			return {};
		},
	};

	// answers one API call: [body, delayMs]
	function call(p) {
		const fn = api[p.module + '.' + p.action];
		try {
			if (!fn) fail('UNKNOWN_ACTION');
			const r = fn(p, byKey(p.userkey)) || {};
			if (r.raw) return [r.raw];
			const response = Object.assign({ success: true }, r.response);
			if (p.pull) return [(r.packages || []).concat([Object.assign({ action: 'response' }, response)]), r.delay];
			return [response, r.delay];
		} catch (e) {
			if (!e || !e.errorcode) throw e;
			return [{ success: false, errorcode: e.errorcode }];
		}
	}

	// ---------- admin ----------
	function admin(o) {
		const acc = o.userid !== undefined ? account(+o.userid) : undefined;
		switch (o.op) {
			case 'ban':
				need(acc).banned = o.value !== false;
				if (acc.banned) toUser(acc, [{ action: 'Ban', userid: acc.id }]);
				return { banned: acc.banned };
			case 'remove':
				need(acc);
				toMap([{ action: 'RemoveUser', userid: acc.id }]);
				w.fleets = w.fleets.filter(f => f.userid !== acc.id);
				w.bases = w.bases.filter(b => b.userid !== acc.id || b.type !== 'main');
				for (const b of w.bases) if (b.userid === acc.id) Object.assign(b, { userid: 0, fractionid: 0 });
				return {};
			case 'offline':
				toMap([{ action: 'Offline', userid: need(acc).id }]);
				return {};
			case 'mapend': {
				const winner = +(o.winnerFraction || w.map.fractions.reduce((a, b) => b.battlescore > a.battlescore ? b : a).fractionid);
				const fractionScore = {};
				for (const f of w.map.fractions) fractionScore[f.fractionid] = f.battlescore;
				for (const a of w.accounts.filter(x => x.mapid === w.map.id)) {
					const won = a.fractionid === winner, score = a.battlepoints + a.basepoints;
					a.totalscore += score;
					a.battlepoints = a.basepoints = 0;
					if (won) { a.wonmaps++; a.league++; } else a.loosemaps++;
					toUser(a, [{ action: 'MapEnd', isWinner: won, winnerFraction: winner, score, fractionScore, league: a.league }]);
				}
				w.mapends.push({ mapid: w.map.id, winnerFraction: winner, fractionScore });
				toMap([mapScore()]);
				w.map.id = +(o.newMapId || w.map.id + 1);
				for (const f of w.map.fractions) f.battlescore = 0;
				return { winnerFraction: winner, mapid: w.map.id };
			}
			case 'config':
				w.config[o.key] = String(o.value);
				net.push({ all: true }, [{ action: 'Config', entries: { [o.key]: String(o.value) } }]);
				return {};
			case 'user':
				Object.assign(need(acc), o.set);
				toUser(acc, [userData(acc)]);
				return userData(acc);
			case 'resources':
				Object.assign(need(acc).resources, o.resources);
				toUser(acc, [resources(acc)]);
				return acc.resources;
			case 'push':
				net.push(Object.assign({}, o.filter, o.filter && o.filter.userid !== undefined ? { userkey: (account(+o.filter.userid) || {}).userkey } : {}), o.packages || []);
				return {};
			case 'reset':
				reset();
				return {};
		}
		fail('UNKNOWN_ACTION');
	}

	function state() {
		w.fleets.forEach(settle);
		const s = Object.assign({}, w, { later: w.later.length, online: w.accounts.filter(a => net.online(a.userkey)).map(a => a.id) });
		return s;
	}

	// a socket closed: the others on its map see the player go offline
	function disconnected(filter) {
		const acc = byKey(filter.userkey);
		if (acc && filter.mapid && !net.online(acc.userkey)) net.push({ mapid: filter.mapid, exceptKey: acc.userkey }, [{ action: 'Offline', userid: acc.id }]);
	}

	reset();
	return { call, admin, state, tick, disconnected };
};
