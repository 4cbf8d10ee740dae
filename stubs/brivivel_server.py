"""Stands in for the BRIVIVEL backup service that TALMEREX's SoapManager talks to (the host's
appSettings "url" points at it): a SOAP 1.1 endpoint in namespace "DorteDor" for GetUserInfoXML,
BrowseRemoteSync_Mobile, SearchRemoteSync and GenerateExpiryDownloadLink_Temp, and the download
links it hands out (GET, honouring "Range: bytes=N-"). Files are served as stored; the client
hands them on to its host's Decompressd handler unchanged.

Usage: python3 stubs/brivivel_server.py PORT DATA_FOLDER

Accounts live in DATA_FOLDER, filled by the tests:
    DATA_FOLDER/<user>/password        the account's password (one line)
    DATA_FOLDER/<user>/ignore-range    if present, the account's download links ignore "Range" and
                                       send the whole file, as some servers do
    DATA_FOLDER/<user>/<machine>/...   one folder per backed-up machine, holding its folders and
                                       files as backed up
Each call's settings carry the user name, a time stamp and HMAC-SHA1(key = Base64(SHA-256(
password)), "user\\n" + timestamp); a wrong token or a time stamp more than ten minutes off is
refused. Machine GUIDs and item UUIDs are derived from the user, machine and path; a machine's
top folder has UUID "0". Browse and search (by part of a name, any case) page by limit and page
number from 1. A download link names a file by its path in the machine (fileHasPath True) or by
its name in the folder UUIDParent (False, as for search hits), and lasts an hour.
"""
import base64
import hashlib
import hmac
import os
import re
import secrets
import sys
import threading
import time
import uuid
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape, quoteattr

PORT = int(sys.argv[1])
DATA = sys.argv[2]
os.makedirs(DATA, exist_ok=True)
NS = "DorteDor"
EPOCH_DIFF = 116444736000000000  # 1601-01-01 to 1970-01-01 in 100 ns ticks
LINK_LIFE = 3600
_links = {}
_lock = threading.Lock()


class Fault(Exception):
    pass


def filetime(seconds):
    return str(int(seconds * 10000000) + EPOCH_DIFF)


def token(password, user, stamp):
    key = base64.b64encode(hashlib.sha256(password.encode()).digest())
    mac = hmac.new(key, (user + "\n" + stamp).encode(), hashlib.sha1).digest()
    return base64.b64encode(mac).decode()


def sign_in(settings_xml):
    """Returns (code, message, user, settings element); code 0 means signed in."""
    s = ET.fromstring(settings_xml).find("Settings")
    user, sent, stamp = (s.findtext(n) or "" for n in ("Username", "Password", "TimeStamp"))
    pw_file = os.path.join(DATA, user, "password")
    if not user or "/" in user or user.startswith(".") or not os.path.isfile(pw_file):
        return 2012, "Invalid username or password", user, s
    with open(pw_file, encoding="utf-8") as f:
        password = f.read().rstrip("\r\n")
    if not hmac.compare_digest(token(password, user, stamp), sent):
        return 2012, "Invalid username or password", user, s
    if not stamp.isdigit() or abs(int(stamp) - int(filetime(time.time()))) > 600 * 10000000:
        return 2021, "Invalid time stamp", user, s
    return 0, "", user, s


def machine_guid(user, name):
    return str(uuid.uuid5(uuid.NAMESPACE_URL, "brivivel:%s/%s" % (user, name)))


def item_uuid(guid, rel):
    return "0" if rel == "" else str(uuid.uuid5(uuid.NAMESPACE_URL, "brivivel:%s:%s" % (guid, rel)))


def machines(user):
    root = os.path.join(DATA, user)
    return sorted(n for n in os.listdir(root) if os.path.isdir(os.path.join(root, n)))


def machine_root(user, guid):
    for name in machines(user):
        if machine_guid(user, name) == guid:
            return os.path.join(DATA, user, name)
    raise Fault("Machine not found")


def walk(root):
    """Yields the path of every folder and file under root, relative to it, in sorted order."""
    for top, dirs, files in os.walk(root):
        dirs.sort()
        for n in dirs + sorted(files):
            yield os.path.relpath(os.path.join(top, n), root).replace(os.sep, "/")


def folder_of(root, guid, sUUID):
    if sUUID == "0":
        return ""
    for rel in walk(root):
        if os.path.isdir(os.path.join(root, rel)) and item_uuid(guid, rel) == sUUID:
            return rel
    raise Fault("Folder not found")


def item_xml(root, guid, rel):
    path = os.path.join(root, rel)
    st = os.stat(path)
    is_dir = os.path.isdir(path)
    parent = rel.rpartition("/")[0]
    attrs = {
        "Name": rel.rpartition("/")[2], "ModificationDate": filetime(st.st_mtime),
        "Size": "0" if is_dir else str(st.st_size), "UUID": item_uuid(guid, rel),
        "ParentUUID": item_uuid(guid, parent), "RelativePath": rel, "RelativeIndex": "0",
        "IsBlockLevel": "0", "Flags": "4" if is_dir else "0", "VersionNumber": "1",
    }
    return "<Item %s />" % " ".join("%s=%s" % (k, quoteattr(v)) for k, v in attrs.items())


def page(rels, limit, number):
    start = (max(number, 1) - 1) * limit
    return rels[start:start + limit]


def get_user_info(p):
    code, message, user, _ = sign_in(p["settingsAsXml"])
    if code:
        return ("array", [str(code), message, ""])
    out = []
    for name in machines(user):
        root = os.path.join(DATA, user, name)
        rels = list(walk(root))
        size = sum(os.path.getsize(os.path.join(root, r)) for r in rels if os.path.isfile(os.path.join(root, r)))
        last = max([os.stat(root).st_mtime] + [os.stat(os.path.join(root, r)).st_mtime for r in rels])
        fields = [
            ("ID", str(len(out) + 1)), ("UserID", "1"), ("MachineName", name),
            ("MachineGUID", machine_guid(user, name)), ("SystemAccount", ""), ("ActiveDirectory", ""),
            ("OriginalMachineSize", str(size)), ("CompressedMachineSize", str(size)),
            ("MachineSizeCost", str(size)), ("Status", "Active"), ("IPAddress", "127.0.0.1"),
            ("Proxy", ""), ("MAC", ""), ("WinVersion", ""), ("ComputerType", ""),
            ("BackupDate", filetime(last)), ("RestoreDate", ""), ("LastActionDate", filetime(last)),
            ("ProtectionLevel", "0"), ("Email", ""), ("IspolicyUpdate", "False"),
            ("IsMachinePaused", "False"), ("IsMachineUpdate", "False"), ("RemoteRestore", ""),
            ("CreateDate", filetime(os.stat(root).st_ctime)), ("TimeLinePassword", ""), ("Flag", "0"),
        ]
        out.append("<Machine>%s</Machine>" % "".join("<%s>%s</%s>" % (k, escape(v), k) for k, v in fields))
    return ("array", ["0", "", "<UserInfo><RegEndDate></RegEndDate><Machines>%s</Machines></UserInfo>" % "".join(out)])


def signed(settings_xml):
    code, message, user, s = sign_in(settings_xml)
    if code:
        raise Fault(message)
    guid = s.findtext("GUID") or ""
    return user, guid, s, machine_root(user, guid)


def browse(p):
    user, guid, _, root = signed(p["SettingsAsXml"])
    folder = folder_of(root, guid, p["sUUID"])
    base = os.path.join(root, folder)
    names = sorted(os.listdir(base), key=lambda n: (not os.path.isdir(os.path.join(base, n)), n))
    rels = [(folder + "/" + n).lstrip("/") for n in names]
    items = page(rels, int(p["limit"]), int(p["pageNumber"]))
    return ("doc", "<Items>%s</Items>" % "".join(item_xml(root, guid, r) for r in items))


def search(p):
    user, guid, _, root = signed(p["SettingsAsXml"])
    key = p["key"].lower()
    rels = [r for r in walk(root) if key in r.rpartition("/")[2].lower()]
    items = page(rels, int(p["limit"]), int(p["pageNumber"]))
    return ("doc", "<Items>%s</Items>" % "".join(item_xml(root, guid, r) for r in items))


def download_link(p):
    user, guid, s, root = signed(p["SettingsAsXml"])
    key = base64.b64decode(s.findtext("Key") or "").decode("utf-8").strip("/")
    if (s.findtext("fileHasPath") or "").lower() == "true":
        rel = key
    else:
        rel = (folder_of(root, guid, p["UUIDParent"]) + "/" + key).lstrip("/")
    path = os.path.realpath(os.path.join(root, rel))
    if not path.startswith(os.path.realpath(root) + os.sep) or not os.path.isfile(path):
        raise Fault("File not found")
    link = secrets.token_hex(16)
    with _lock:
        _links[link] = (path, time.time() + LINK_LIFE, os.path.join(DATA, user, "ignore-range"))
    return ("doc", "<Link><ExpiryLink>http://%s/download/%s</ExpiryLink></Link>" % (p["Host"], link))


CALLS = {
    "GetUserInfoXML": get_user_info,
    "BrowseRemoteSync_Mobile": browse,
    "SearchRemoteSync": search,
    "GenerateExpiryDownloadLink_Temp": download_link,
}


def envelope(body):
    return ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope '
            'xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/" '
            'xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" '
            'xmlns:xsd="http://www.w3.org/2001/XMLSchema"><soap:Body>%s</soap:Body></soap:Envelope>' % body)


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, *args):
        pass

    def send(self, status, body, ctype, headers=()):
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        for k, v in headers:
            self.send_header(k, v)
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        data = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        try:
            call = ET.fromstring(data).find("{http://schemas.xmlsoap.org/soap/envelope/}Body")[0]
            name = call.tag.split("}")[-1]
            if name not in CALLS:
                raise Fault("Unknown method " + name)
            params = {c.tag.split("}")[-1]: c.text or "" for c in call}
            params["Host"] = self.headers["Host"]
            kind, value = CALLS[name](params)
        except Exception as e:
            fault = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>%s</faultstring></soap:Fault>" % escape(str(e))
            return self.send(500, envelope(fault).encode(), "text/xml; charset=utf-8")
        if kind == "array":
            inner = "".join('<anyType xsi:type="xsd:string">%s</anyType>' % escape(v) for v in value)
        else:
            inner = value
        body = '<%sResponse xmlns="%s"><%sResult>%s</%sResult></%sResponse>' % (name, NS, name, inner, name, name)
        self.send(200, envelope(body).encode(), "text/xml; charset=utf-8")

    def do_GET(self):
        m = re.fullmatch(r"/download/([0-9a-f]+)", self.path)
        with _lock:
            entry = _links.get(m.group(1)) if m else None
        if not entry or entry[1] < time.time() or not os.path.isfile(entry[0]):
            return self.send(404, b"Not found", "text/plain")
        with open(entry[0], "rb") as f:
            content = f.read()
        r = re.fullmatch(r"bytes=(\d+)-", self.headers.get("Range", "").strip())
        if not r or os.path.exists(entry[2]):
            return self.send(200, content, "application/octet-stream")
        start = int(r.group(1))
        if start >= len(content):
            return self.send(416, b"", "text/plain", [("Content-Range", "bytes */%d" % len(content))])
        self.send(206, content[start:], "application/octet-stream",
                  [("Content-Range", "bytes %d-%d/%d" % (start, len(content) - 1, len(content)))])


class Server(ThreadingHTTPServer):
    daemon_threads = True

    def handle_error(self, request, client_address):
        # A client that drops its connection (a paused or cancelled download) is no error here.
        if not isinstance(sys.exc_info()[1], ConnectionError):
            super().handle_error(request, client_address)


Server(("127.0.0.1", PORT), Handler).serve_forever()
