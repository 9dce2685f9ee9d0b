// Stand-in for the legacy agent's cloud API and settings service (HTTP part). Routes, as the agent's
// code builds them (CYRORIO.Agent ApiUrls / CyrorioDataWritter / FeedbackService, 040 SettingsServiceClient):
//   POST /api/agent/register            RegisterRequestData -> RegisterResponseData
//   POST /api/agent/settings            SettingsRequestData -> SettingsResponseData (from state.settings)
//   POST /check                         CheckUpdateRequestData -> CheckUpdateResponseData (jobs.js checkUpdate)
//   GET  /api/v{stage}/computerservice/{owner}/{hid}/license -> {Valid:false}: the licence is always refused
//   POST /api/v{stage}/stat/{owner}/{hid}/{dataType}  zip -> ServerResponseData
//   POST /api/agent/updatenetwork       UpdateNetworkData -> ErrorResponseData
//   POST /api/agent/message             MessageRequestData (agent -> server channel) -> ErrorResponseData
//   POST /api/agent/reportissue         multipart requestData (JSON) + fileData (zip) -> ErrorResponseData
//   GET  /api/custom/public/{product}/{key}/data?ownerId&hid&sellarioStageKey -> SettingsData
//   GET  /api/public/alertsettings/profile?ownerId&hid&sellarioStageKey    -> HeaderAlertProfile
// Control (for a user or a test): GET /control/state (what was received), POST /control/settings (merge
// into the settings answer).
const state = {
  registrations: [], settingsRequests: [], licenceChecks: [], uploads: [], reports: [], networks: [], messages: [],
  settings: { ReadOnly: false, AllowPowerShell: true, HideTrayIcon: false, ComputerSettings: [], ValidComputerSettings: true,
    GroupTasks: [], ValidGroupTasks: false, SnmpSettings: null, ValidSnmpSettings: false, CompanyId: null, ValidCompanyId: false },
  customSettings: {}, // by "product/key", put in with /control/custom (jobs.js)
};

const ok = (extra) => Object.assign({ Error: false, ErrorCode: 0, ErrorText: null }, extra);
const who = (b) => `${b.Computer && b.Computer.HID} owner=${b.Agent && b.Agent.OwnerId}`;

// multipart/form-data -> {name: {filename, data(Buffer)}}
function multipart(buf, contentType) {
  const boundary = '--' + /boundary="?([^";]+)"?/.exec(contentType)[1];
  const parts = {};
  let start = buf.indexOf(boundary);
  while (start >= 0) {
    const next = buf.indexOf(boundary, start + boundary.length);
    if (next < 0) break;
    const part = buf.subarray(start + boundary.length + 2, next - 2);
    const split = part.indexOf('\r\n\r\n');
    const head = part.subarray(0, split).toString();
    const name = /name="?([^";\r\n]+)"?/.exec(head);
    const file = /filename="?([^";\r\n]+)"?/.exec(head);
    if (name) parts[name[1]] = { filename: file && file[1], data: part.subarray(split + 4) };
    start = next;
  }
  return parts;
}

const json = (req) => JSON.parse(req.raw.toString() || '{}');

const routes = {
  'POST /api/agent/register': (req) => {
    const b = json(req);
    state.registrations.push(b);
    console.log(`register: ${who(b)} version=${b.Agent && b.Agent.Version}`);
    return ok({ ServerUtcTime: new Date().toISOString(), UrlWhiteList: require('./jobs').state.urlWhiteList, MaxUploadFileSize: 1000000, StorageData: {} });
  },
  'POST /api/agent/settings': (req) => {
    const b = json(req);
    state.settingsRequests.push(b);
    console.log(`settings: ${who(b)} -> ReadOnly=${state.settings.ReadOnly} AllowPowerShell=${state.settings.AllowPowerShell}`);
    return ok(state.settings);
  },
  'POST /check': (req) => {
    const b = json(req);
    console.log(`check update: ${who(b)}`);
    return ok(require('./jobs').checkUpdate(b));
  },
  'POST /api/agent/updatenetwork': (req) => {
    state.networks.push(json(req));
    return ok();
  },
  'POST /api/agent/message': (req) => {
    const b = json(req);
    state.messages.push({ MessageId: b.MessageId, Message: b.Message, Data: b.Data });
    console.log(`message: channel=${b.MessageId} ${b.Message}`);
    return ok();
  },
  'POST /api/agent/reportissue': (req) => {
    const parts = multipart(req.raw, req.headers['content-type'] || '');
    const data = JSON.parse(parts.requestData.data.toString());
    state.reports.push({ Message: data.Message, HID: data.Computer && data.Computer.HID, fileData: parts.fileData ? parts.fileData.data.length : 0 });
    console.log(`report issue: ${who(data)} zip=${parts.fileData ? parts.fileData.data.length : 0} bytes`);
    return ok();
  },
  'GET /control/state': () => state,
  'POST /control/settings': (req) => Object.assign(state.settings, json(req)),
};

const patterns = [
  [/^GET \/api\/v([^/]*)\/computerservice\/([^/]+)\/([^/]+)\/license$/, (req, m) => {
    state.licenceChecks.push({ stage: m[1], owner: m[2], hid: m[3], query: Object.fromEntries(req.query) });
    console.log(`licence: owner=${m[2]} hid=${m[3]} -> refused`);
    return { Valid: false };
  }],
  [/^POST \/api\/v([^/]*)\/stat\/([^/]+)\/([^/]+)\/(\d+)$/, (req, m) => {
    state.uploads.push({ stage: m[1], owner: m[2], hid: m[3], dataType: Number(m[4]), bytes: req.raw.length });
    console.log(`stat upload: hid=${m[3]} dataType=${m[4]} ${req.raw.length} bytes`);
    return ok({ ServerUtcTime: new Date().toISOString(), UrlWhiteList: require('./jobs').state.urlWhiteList, MaxUploadFileSize: 1000000 });
  }],
  [/^GET \/api\/custom\/public\/([^/]+)\/([^/]+)\/data$/, (req, m) => {
    console.log(`custom settings: ${m[1]}/${m[2]} hid=${req.query.get('hid')}`);
    return { Body: JSON.stringify(state.customSettings[`${m[1]}/${m[2]}`] || {}), Md5: null };
  }],
  [/^GET \/api\/public\/alertsettings\/profile$/, (req) => {
    console.log(`alert profile: hid=${req.query.get('hid')}`);
    const alerts = require('./jobs').state.alertProfile;
    return { SettingsMetaData: { Md5: alerts.Md5, LastModified: alerts.LastModified, Path: null }, PostActions: alerts.PostActions, Notifications: alerts.Notifications, LastModified: alerts.LastModified };
  }],
];

function find(method, path) {
  const key = `${method} ${path}`;
  if (routes[key]) return (req) => routes[key](req);
  const job = require('./jobs').find(key);
  if (job) return job;
  for (const [re, fn] of patterns) {
    const m = re.exec(key);
    if (m) return (req) => fn(req, m);
  }
  return null;
}

module.exports = { find, state };
