"""Stands in for the Brasavex storage service that GartaZo talks to (the host's appSettings
"BrasavexUrl" points Transport at it): the REST commands that Transport posts below /ws/ (plain
http, 127.0.0.1 port 80), the upload node that Uploader sends its chunked multipart uploads to
(https, 127.0.0.1 port 443), and the download links it hands out (GET on port 80, honouring
"Range: bytes=N-"; for a file whose name starts with "cut-" the link announces the whole length
but sends half of it and closes the connection, as a connection lost mid-download does). Every reply is the XML that GartaZo's parsers read: a Response root with
ResponseCode (0 on success) and ErrorMessage, the listed items' FSItemAttributes elements,
MetadataInfo elements, and the UploadNode's IPAddress and AccessToken.

Usage: python3 stubs/brasavex_server.py [CERT_FOLDER]

At start it makes, with openssl, a self-signed certificate for IP 127.0.0.1 in CERT_FOLDER
(default /tmp/brasavex_stub; kept and reused if already there): cert.pem and key.pem. Mono trusts
it after `cert-sync --user CERT_FOLDER/cert.pem`.
It has one test account: application key "test-app-key", application "TestApp", user "testuser",
password "testpass". Child accounts created through CreateChildAccount become accounts of the
same application that can sign in.
Accounts, folders, files and metadata are kept in memory while it runs. A session token lapses
at Logout; commands then get code 80006.

Codes: 0 success, 80006 session expired, 80001 wrong user name or password, 80002 unknown
application key, 70001 bad parameter, 70005 path not found, 70008 folder already exists,
70009 name already taken, 70201 child user name taken, 80102 unknown upload token, 70120 part
incomplete, 70121 part does not start where the received data ends (its message carries
"offset=N," with the bytes received so far).
"""
import fnmatch
import os
import re
import secrets
import ssl
import subprocess
import sys
import threading
import time
from datetime import datetime
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, quote, urlsplit
from xml.sax.saxutils import escape

_lock = threading.Lock()
_accounts = {}  # (app key, user) -> Account
_sessions = {}  # session token -> Account
_uploads = {}  # upload token -> Upload
_links = {}  # download token -> (Account, path parts, expiry)


class Fault(Exception):
    def __init__(self, code, message):
        super().__init__(message)
        self.code = code
        self.message = message


class Node:
    def __init__(self, name, is_file, data=b""):
        self.name = name
        self.is_file = is_file
        self.data = data
        self.children = {}  # folders: name -> Node
        self.metadata = {}  # type -> value, in the order first set
        self.created = datetime.now().replace(microsecond=0)


class Account:
    def __init__(self, app_key, app_name, user, password):
        self.app_key, self.app_name, self.user, self.password = app_key, app_name, user, password
        self.root = Node("", False)
        self.children = []  # user names of child accounts


class Upload:
    def __init__(self, account, size):
        self.account = account
        self.size = size
        self.data = bytearray()
        self.lock = threading.Lock()


# ---- paths ----

def split_path(acct, path):
    """'//app/user/a/b' (absolute; must be the account's own) or 'a/b', '/a/b' (from the user's
    root) -> ['a', 'b']."""
    if path.startswith("//"):
        parts = path[2:].split("/")
        if len(parts) < 2 or parts[0] != acct.app_name or parts[1] != acct.user:
            raise Fault(70005, "Path not found: " + path)
        parts = parts[2:]
    else:
        parts = path.split("/")
    return [p for p in parts if p]


def abs_path(acct, parts):
    return "//%s/%s/%s" % (acct.app_name, acct.user, "/".join(parts))


def find(acct, parts, want_file=None):
    node = acct.root
    for p in parts:
        node = None if node.is_file else node.children.get(p)
        if node is None:
            break
    if node is None or (want_file is not None and node.is_file != want_file):
        raise Fault(70005, "Path not found: /" + "/".join(parts))
    return node


def make_folders(acct, parts):
    node = acct.root
    for p in parts:
        child = node.children.get(p)
        if child is None:
            child = node.children[p] = Node(p, False)
        elif child.is_file:
            raise Fault(70009, "A file has that name: " + p)
        node = child
    return node


def check_name(name):
    if not name or "/" in name or "\\" in name:
        raise Fault(70001, "Invalid name: " + name)
    return name


# ---- XML ----

def iso(dt):
    return dt.strftime("%Y-%m-%dT%H:%M:%S")


def item_xml(tag, acct, parts, node):
    meta = "; ".join("%s:%s" % kv for kv in node.metadata.items())
    x = "<%s><Name>%s</Name><Path>%s</Path><CreatedDate>%s</CreatedDate><Metadata>%s</Metadata><FileTags></FileTags>" % (
        tag, escape(node.name), escape(abs_path(acct, parts)), iso(node.created), escape(meta))
    if node.is_file:
        x += "<SizeBytes>%d</SizeBytes>" % len(node.data)
    else:
        kids = node.children.values()
        x += "<FolderCount>%d</FolderCount><FileCount>%d</FileCount>" % (
            sum(not k.is_file for k in kids), sum(k.is_file for k in kids))
    return x + "</%s>" % tag


def response(code=0, body="", message=""):
    if code:
        body = "<ErrorMessage>%s</ErrorMessage>" % escape(message)
    return ('<?xml version="1.0" encoding="utf-8"?><Response><ResponseCode>%d</ResponseCode>%s</Response>'
            % (code, body)).encode("utf-8")


# ---- parameters ----

def one(q, name, default=None):
    v = q.get(name)
    if v:
        return v[0]
    if default is None:
        raise Fault(70001, "Missing parameter: " + name)
    return default


def number(q, name, default=None):
    try:
        return int(one(q, name, default))
    except ValueError:
        raise Fault(70001, "Not a number: " + name)


def page(items, q):
    size = number(q, "pageSize", "500")
    first = (number(q, "pageNumber", "1") - 1) * size
    if size < 1 or first < 0:
        raise Fault(70001, "Invalid page")
    return items[first:first + size]


# ---- commands (each runs under _lock) ----

def cmd_login(q, h):
    key, user = one(q, "appKey"), one(q, "userName")
    if not any(k == key for k, _ in _accounts):
        raise Fault(80002, "Invalid application key")
    acct = _accounts.get((key, user))
    if acct is None or acct.password != one(q, "password", ""):
        raise Fault(80001, "Invalid user name or password")
    token = secrets.token_hex(16)
    _sessions[token] = acct
    return "<SessionToken>%s</SessionToken>" % token


def cmd_logout(acct, q, h):
    _sessions.pop(one(q, "sessionToken"), None)


def cmd_list_folder(acct, q, h):
    parts = split_path(acct, one(q, "folderPath"))
    folder = find(acct, parts, False)
    if one(q, "sortCode", "ByName") != "ByName":
        raise Fault(70001, "Unknown sort code")
    desc = one(q, "sortDescending", "false").lower() == "true"
    kids = sorted(folder.children.values(), key=lambda n: n.name.lower(), reverse=desc)
    kids = [k for k in kids if not k.is_file] + [k for k in kids if k.is_file]
    own = item_xml("ListFolder", acct, parts, folder)[:-len("</ListFolder>")]
    return own + "".join(item_xml("File" if k.is_file else "Folder", acct, parts + [k.name], k)
                         for k in page(kids, q)) + "</ListFolder>"


def cmd_create_folders(acct, q, h):
    for path in q.get("folderPath", []):
        parts = split_path(acct, path)
        if not parts:
            raise Fault(70001, "Invalid folder path")
        parent = make_folders(acct, parts[:-1])
        if parts[-1] in parent.children:
            raise Fault(70008, "Folder already exists: " + path)
        parent.children[parts[-1]] = Node(parts[-1], False)


def delete(acct, paths, want_file):
    for path in paths:
        parts = split_path(acct, path)
        if not parts:
            raise Fault(70001, "The root cannot be deleted")
        find(acct, parts, want_file)
        del find(acct, parts[:-1]).children[parts[-1]]


def cmd_delete_folders(acct, q, h):
    delete(acct, q.get("folderPath", []), False)


def cmd_delete_files(acct, q, h):
    delete(acct, q.get("filePath", []), True)


def cmd_move_files(acct, q, h):
    dest = find(acct, split_path(acct, one(q, "destFolderPath")), False)
    for path in q.get("srcFilePath", []):
        parts = split_path(acct, path)
        node, parent = find(acct, parts, True), find(acct, parts[:-1])
        if parent is dest:
            continue
        if node.name in dest.children:
            raise Fault(70009, "An item with that name already exists: " + node.name)
        del parent.children[node.name]
        dest.children[node.name] = node


def rename(acct, path, new_name, want_file):
    parts = split_path(acct, path)
    if not parts:
        raise Fault(70001, "The root cannot be renamed")
    node, parent = find(acct, parts, want_file), find(acct, parts[:-1])
    if check_name(new_name) in parent.children:
        raise Fault(70009, "An item with that name already exists: " + new_name)
    del parent.children[node.name]
    node.name = new_name
    parent.children[new_name] = node


def cmd_rename_folder(acct, q, h):
    rename(acct, one(q, "folderPath"), one(q, "newFolderName"), False)


def cmd_rename_file(acct, q, h):
    rename(acct, one(q, "filePath"), one(q, "newFileName"), True)


def host_name(h):
    """The address the command came to, without a port: the upload node is this same machine."""
    return (h.headers.get("Host") or "127.0.0.1").split(":")[0]


def cmd_get_upload_node(acct, q, h):
    size = number(q, "sizeBytes")
    if size < 0:
        raise Fault(70001, "Invalid size")
    token = secrets.token_hex(16)
    _uploads[token] = Upload(acct, size)
    return "<UploadNode><IPAddress>%s</IPAddress><AccessToken>%s</AccessToken></UploadNode>" % (
        escape(host_name(h)), token)


def cmd_get_download_links(acct, q, h):
    expiry = time.time() + number(q, "expiration", "1024")
    out = ""
    for path in q.get("filePath", []):
        parts = split_path(acct, path)
        find(acct, parts, True)
        token = secrets.token_hex(16)
        _links[token] = (acct, parts, expiry)
        url = "http://%s/Download/%s/%s" % (h.headers.get("Host") or "127.0.0.1", token, quote(parts[-1]))
        out += "<Download><Path>%s</Path><DownloadURL>%s</DownloadURL></Download>" % (
            escape(abs_path(acct, parts)), escape(url))
    return out


def cmd_search(acct, q, h):
    pattern = one(q, "name", "*").lower()
    if one(q, "fileType", "All") != "All":
        raise Fault(70001, "Unknown file type")
    lo, hi = number(q, "minSize", "0"), number(q, "maxSize", str(sys.maxsize))
    try:
        start = datetime.fromisoformat(one(q, "createdFrom", "0001-01-01T00:00:00"))
        end = datetime.fromisoformat(one(q, "createdTo", "9999-12-31T23:59:59"))
    except ValueError:
        raise Fault(70001, "Invalid date")
    found = []

    def walk(node, parts):
        for k in sorted(node.children.values(), key=lambda n: n.name.lower()):
            kp = parts + [k.name]
            if (fnmatch.fnmatchcase(k.name.lower(), pattern) and start <= k.created <= end
                    and (not k.is_file or lo <= len(k.data) <= hi)):
                found.append((kp, k))
            if not k.is_file:
                walk(k, kp)
    walk(acct.root, [])
    out = "".join(
        "<SearchItem><IsFile>%s</IsFile><ItemName>%s</ItemName><ItemPath>%s</ItemPath>"
        "<SizeBytes>%d</SizeBytes><CreatedDate>%s</CreatedDate></SearchItem>"
        % ("true" if k.is_file else "false", escape(k.name), escape("/" + "/".join(kp)),
           len(k.data), iso(k.created))
        for kp, k in found[:number(q, "maxResults", "1000")])
    return "<SearchResults>%s</SearchResults>" % out


def cmd_get_metadata(acct, q, h):
    node = find(acct, split_path(acct, one(q, "path")))
    return "<Metadata>%s</Metadata>" % "".join(
        "<MetadataInfo><Type>%s</Type><Value>%s</Value></MetadataInfo>" % (escape(t), escape(v))
        for t, v in node.metadata.items())


def cmd_set_metadata(acct, q, h):
    node = find(acct, split_path(acct, one(q, "path")))
    pairs = [m.split(":", 1) for m in q.get("metadata", [])]
    if any(len(p) != 2 or not p[0] for p in pairs):
        raise Fault(70001, "Metadata must be given as type:value")
    for t, v in pairs:
        node.metadata[t] = v


def cmd_delete_metadata(acct, q, h):
    node = find(acct, split_path(acct, one(q, "path")))
    for t in q.get("metadata", []):
        node.metadata.pop(t, None)


def cmd_delete_all_metadata(acct, q, h):
    find(acct, split_path(acct, one(q, "path"))).metadata.clear()


def cmd_create_child(acct, q, h):
    user, password = check_name(one(q, "userName")), one(q, "password")
    if (acct.app_key, user) in _accounts:
        raise Fault(70201, "User name already exists: " + user)
    _accounts[(acct.app_key, user)] = Account(acct.app_key, acct.app_name, user, password)
    acct.children.append(user)


def cmd_list_children(acct, q, h):
    return "<ChildAccounts>%s</ChildAccounts>" % "".join(
        "<UserName>%s</UserName>" % escape(u) for u in page(acct.children, q))


COMMANDS = {
    "Authentication/Logout.ashx": cmd_logout,
    "IMFS/ListFolder.ashx": cmd_list_folder,
    "IMFS/CreateFolders.ashx": cmd_create_folders,
    "IMFS/DeleteFolders.ashx": cmd_delete_folders,
    "IMFS/DeleteFiles.ashx": cmd_delete_files,
    "IMFS/MoveFiles.ashx": cmd_move_files,
    "IMFS/RenameFolder.ashx": cmd_rename_folder,
    "IMFS/RenameFile.ashx": cmd_rename_file,
    "IMFS/GetUploadNode.ashx": cmd_get_upload_node,
    "IMFS/GetDownloadLinks.ashx": cmd_get_download_links,
    "IMFS/SearchFileSystem.ashx": cmd_search,
    "Metadata/GetMetadata.ashx": cmd_get_metadata,
    "Metadata/SetMetadata.ashx": cmd_set_metadata,
    "Metadata/DeleteMetadata.ashx": cmd_delete_metadata,
    "Metadata/DeleteAllMetadata.ashx": cmd_delete_all_metadata,
    "Accounting/CreateChildAccount.ashx": cmd_create_child,
    "Accounting/ListChildAccounts.ashx": cmd_list_children,
}


# ---- HTTP ----

class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, *args):
        pass

    def send(self, status, body, headers=()):
        self.send_response(status)
        for k, v in headers:
            self.send_header(k, v)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        try:
            self.wfile.write(body)
        except OSError:
            self.close_connection = True

    def read_body(self):
        length = int(self.headers.get("Content-Length") or 0)
        body = self.rfile.read(length)
        return body if len(body) == length else None


class RestHandler(Handler):
    def do_POST(self):
        url = urlsplit(self.path)
        body = self.read_body()
        if body is None:
            self.close_connection = True
            return
        q = parse_qs(url.query, keep_blank_values=True)
        for k, v in parse_qs(body.decode("utf-8"), keep_blank_values=True).items():
            q.setdefault(k, []).extend(v)
        name = url.path[len("/ws/"):] if url.path.startswith("/ws/") else None
        if name != "Authentication/Login.ashx" and name not in COMMANDS:
            return self.send(404, b"Unknown command")
        try:
            with _lock:
                if name == "Authentication/Login.ashx":
                    out = cmd_login(q, self)
                else:
                    acct = _sessions.get(one(q, "sessionToken", ""))
                    if acct is None:
                        raise Fault(80006, "Session token expired or invalid")
                    out = COMMANDS[name](acct, q, self)
            reply = response(0, out or "")
        except Fault as f:
            reply = response(f.code, message=f.message)
        self.send(200, reply, [("Content-Type", "text/xml; charset=utf-8")])

    def do_GET(self):
        m = re.match(r"^/Download/([0-9a-f]+)/", self.path)
        with _lock:
            link = _links.get(m.group(1)) if m else None
            node = None
            if link and time.time() <= link[2]:
                try:
                    node = find(link[0], link[1], True)
                except Fault:
                    pass
            data = node.data if node else None
        if data is None:
            return self.send(404, b"Link not found or expired")
        headers = [("Content-Type", "application/octet-stream"), ("Accept-Ranges", "bytes")]
        if link[1][-1].startswith("cut-"):  # a connection lost halfway: half the bytes, then closed
            self.send_response(200)
            for k, v in headers + [("Content-Length", str(len(data)))]:
                self.send_header(k, v)
            self.end_headers()
            self.wfile.write(data[:len(data) // 2])
            self.close_connection = True
            return
        r = re.match(r"^bytes=(\d+)-$", self.headers.get("Range", "").strip())
        if not r or not data:
            return self.send(200, data, headers)
        size, start = len(data), int(r.group(1))
        if start >= size:
            return self.send(416, b"", [("Content-Range", "bytes */%d" % size)])
        headers.append(("Content-Range", "bytes %d-%d/%d" % (start, size - 1, size)))
        self.send(206, data[start:], headers)


class UploadHandler(Handler):
    """POST /Upload.ashx?uploadToken=T&destFolderPath=F with one multipart part whose headers
    carry filename="NAME" and "Content-Range: START-END/TOTAL". Parts must follow each other
    (START is the count of bytes already received for T); the file appears in F once TOTAL
    bytes have arrived."""

    def do_POST(self):
        url = urlsplit(self.path)
        body = self.read_body()
        if body is None:  # the client broke off (pause or cancel); nothing of the part is kept
            self.close_connection = True
            return
        try:
            if url.path != "/Upload.ashx":
                raise Fault(70001, "Unknown command")
            q = parse_qs(url.query, keep_blank_values=True)
            with _lock:
                upload = _uploads.get(one(q, "uploadToken", ""))
            if upload is None:
                raise Fault(80102, "Upload token not found or expired")
            with upload.lock:
                self.take_part(upload, one(q, "destFolderPath"), body)
            reply = response(0)
        except Fault as f:
            reply = response(f.code, message=f.message)
        self.send(200, reply, [("Content-Type", "text/xml")])

    def take_part(self, upload, dest, body):
        b = re.search(r'boundary="?([^";]+)"?', self.headers.get("Content-Type", ""))
        if not b:
            raise Fault(70001, "Not a multipart body")
        delim = b"--" + b.group(1).encode()
        first, head_end = body.find(delim), body.find(b"\r\n\r\n")
        last = body.rfind(b"\r\n" + delim + b"--")
        if first < 0 or head_end < first or last < head_end:
            raise Fault(70120, "Malformed or incomplete part")
        head = body[first + len(delim):head_end].decode("utf-8", "replace")
        data = body[head_end + 4:last]
        name = re.search(r'filename="([^"]*)"', head)
        rng = re.search(r"Content-Range:\s*(?:bytes\s+)?(\d+)-(\d+)/(\d+)", head)
        if not name or not rng:
            raise Fault(70001, "The part lacks its filename or Content-Range")
        start, end, total = (int(g) for g in rng.groups())
        if total != upload.size:
            raise Fault(70001, "The file size differs from the one the upload was asked for")
        if len(data) != end - start + 1:
            raise Fault(70120, "The part holds %d bytes, its range %d" % (len(data), end - start + 1))
        if start != len(upload.data):
            raise Fault(70121, "Upload offset=%d, the part starting at %d does not follow it"
                        % (len(upload.data), start))
        upload.data += data
        if len(upload.data) == total:
            with _lock:
                acct = upload.account
                folder = make_folders(acct, split_path(acct, dest))
                old = folder.children.get(check_name(name.group(1)))
                if old is not None and not old.is_file:
                    raise Fault(70009, "A folder has that name: " + name.group(1))
                folder.children[name.group(1)] = Node(name.group(1), True, bytes(upload.data))


class Server(ThreadingHTTPServer):
    daemon_threads = True
    request_queue_size = 64

    def handle_error(self, request, client_address):
        if not isinstance(sys.exc_info()[1], OSError):  # a client hanging up is no fault
            super().handle_error(request, client_address)


class TlsServer(Server):
    context = None

    def finish_request(self, request, client_address):
        try:
            tls = self.context.wrap_socket(request, server_side=True)
        except (OSError, ssl.SSLError):
            return
        try:
            super().finish_request(tls, client_address)
        finally:
            tls.close()


def make_certificate(folder):
    os.makedirs(folder, exist_ok=True)
    cert, key = os.path.join(folder, "cert.pem"), os.path.join(folder, "key.pem")
    if not (os.path.exists(cert) and os.path.exists(key)):
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-keyout", key,
                        "-out", cert, "-days", "3650", "-subj", "/CN=127.0.0.1",
                        "-addext", "subjectAltName=IP:127.0.0.1"], check=True, capture_output=True)
    return cert, key


def main():
    _accounts[("test-app-key", "testuser")] = Account("test-app-key", "TestApp", "testuser", "testpass")
    cert, key = make_certificate(sys.argv[1] if len(sys.argv) > 1 else "/tmp/brasavex_stub")
    rest = Server(("127.0.0.1", 80), RestHandler)
    node = TlsServer(("127.0.0.1", 443), UploadHandler)
    node.context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    node.context.load_cert_chain(cert, key)
    threading.Thread(target=node.serve_forever, daemon=True).start()
    rest.serve_forever()


if __name__ == "__main__":
    main()
