// Stand-in for the cloud API calls of the legacy agent's group tasks, software downloads and SNMP registration
// (CYRORIO.Agent ApiUrls). Answers come from what a user or test put in with the control routes:
//   POST /api/agent/grouptask/privatedata  GetGroupTaskPrivateDataRequestData{GroupTaskGuid} -> {HidAccess, PrivateData} of that task
//   POST /api/agent/script/body            GetScriptBodyDataRequestData{VersionGuid} -> {Type, Body} of that script
//   POST /api/agent/software/sourcepath    GetSoftwareSourcePathDataRequestData{SourceGuid} -> {Path, FileName, Command, Arguments, Verified}
//   POST /api/agent/snmp/register          RegisterSnmpData{search_guid, Devices} -> ErrorResponseData
//   GET  /files/{name}                     the bytes of a file put in with /control/files
// The URL white list of the register and upload answers holds this server's /files/ route.
// POST /check (api.js) answers with checkUpdate: an update when the build put in with /control/build {Version, Url} is newer
// than the agent's version.
// Control: POST /control/privatedata {guid, HidAccess, PrivateData}, POST /control/scripts {guid, Type, Body}, POST /control/software {guid, Path, FileName, Command, Arguments,
// Verified}, POST /control/files {name, text}, POST /control/custom {product, key, ...} (the rest merged into the custom
// settings of that product and key, e.g. cyrorio/common {enabled, protectuninstall}), POST /control/alerts {Md5, Notifications,
// PostActions} (the alert profile api.js answers, its LastModified stamped when it changes).
const state = { downloads: [], urlWhiteList: ['^http://127\\.0\\.0\\.1:\\d+/files/'], privateDataRequests: [], scriptRequests: [], sourceRequests: [], snmpRegistrations: [], privateData: {}, scripts: {}, software: {}, files: {}, build: null,
  alertProfile: { Md5: null, Notifications: null, PostActions: null, LastModified: new Date(0).toISOString() } };

const ok = (extra) => Object.assign({ Error: false, ErrorCode: 0, ErrorText: null }, extra);
const fail = (text) => ({ Error: true, ErrorCode: 404, ErrorText: text });
const json = (req) => JSON.parse(req.raw.toString() || '{}');
const hid = (b) => b.Computer && b.Computer.HID;

const routes = {
  'POST /api/agent/grouptask/privatedata': (req) => {
    const b = json(req);
    state.privateDataRequests.push({ GroupTaskGuid: b.GroupTaskGuid, HID: hid(b) });
    const data = state.privateData[String(b.GroupTaskGuid).toLowerCase()];
    console.log(`group task private data: ${b.GroupTaskGuid} hid=${hid(b)} -> ${data ? 'found' : 'unknown'}`);
    return data ? ok(data) : fail(`unknown group task ${b.GroupTaskGuid}`);
  },
  'POST /api/agent/script/body': (req) => {
    const b = json(req);
    state.scriptRequests.push({ VersionGuid: b.VersionGuid, HID: hid(b) });
    const script = state.scripts[String(b.VersionGuid).toLowerCase()];
    console.log(`script body: ${b.VersionGuid} -> ${script ? script.Body.length + ' chars' : 'unknown'}`);
    return script ? ok(script) : fail(`unknown script ${b.VersionGuid}`);
  },
  'POST /api/agent/software/sourcepath': (req) => {
    const b = json(req);
    state.sourceRequests.push({ SourceGuid: b.SourceGuid, HID: hid(b) });
    const source = state.software[String(b.SourceGuid).toLowerCase()];
    console.log(`software source: ${b.SourceGuid} -> ${source ? source.Path : 'unknown'}`);
    return source ? ok(source) : fail(`unknown software source ${b.SourceGuid}`);
  },
  'POST /api/agent/snmp/register': (req) => {
    const b = json(req);
    const devices = JSON.parse(b.Devices || '[]');
    state.snmpRegistrations.push({ SearchGuid: b.search_guid, HID: hid(b), Devices: devices });
    console.log(`snmp register: search=${b.search_guid} ${devices.length} devices`);
    return ok();
  },
  'POST /control/privatedata': (req) => { const b = json(req); state.privateData[b.guid.toLowerCase()] = b; return ok(); },
  'POST /control/scripts': (req) => { const b = json(req); state.scripts[b.guid.toLowerCase()] = { Type: b.Type || 0, Body: b.Body }; return ok(); },
  'POST /control/software': (req) => { const b = json(req); state.software[b.guid.toLowerCase()] = b; return ok(); },
  'POST /control/files': (req) => { const b = json(req); state.files[b.name] = Buffer.from(b.text); return ok(); },
  'POST /control/build': (req) => { state.build = json(req); return ok(); },
  'POST /control/custom': (req) => { const { product, key, ...b } = json(req), all = require('./api').state.customSettings;
    all[`${product}/${key}`] = Object.assign(all[`${product}/${key}`] || {}, b); return ok(); },
  'POST /control/alerts': (req) => { const before = JSON.stringify(state.alertProfile); Object.assign(state.alertProfile, json(req));
    if (JSON.stringify(state.alertProfile) !== before) state.alertProfile.LastModified = new Date().toISOString(); return ok(); },
  'GET /control/jobs': () => state,
};

const newer = (a, b) => { const x = a.split('.').map(Number), y = b.split('.').map(Number);
  for (let i = 0; i < Math.max(x.length, y.length); i++) if ((x[i] || 0) !== (y[i] || 0)) return (x[i] || 0) > (y[i] || 0);
  return false; };

function checkUpdate(b) {
  const version = (b.Agent && b.Agent.Version) || '0';
  const update = state.build && newer(state.build.Version, version);
  console.log(`check update: agent ${version} -> ${update ? state.build.Url : 'no update'}`);
  return update ? { NeedToUpdate: true, BuildUrl: state.build.Url, CurrentBuildNumber: state.build.Version }
    : { NeedToUpdate: false, BuildUrl: null, CurrentBuildNumber: version };
}

function find(key) {
  if (routes[key]) return routes[key];
  const file = /^GET \/files\/([^/]+)$/.exec(key);
  if (file) return () => { state.downloads.push(file[1]); if (!state.files[file[1]]) throw new Error('no such file'); return state.files[file[1]]; };
  return null;
}

module.exports = { find, state, checkUpdate };
