"""Stand-in for the themes portal (http://themes-portal.example/coolthemes/, Common.HomeUri), which can't be had here.

python3 stubs/portal/portal.py PORT VERSION listens on 127.0.0.1:PORT. Clients reach it as their HTTP proxy
(http_proxy=http://127.0.0.1:PORT), so requests come with absolute URIs to the portal. It starts empty, keeps in
memory what clients send and computes every answer from that: coolthemes/xmlrpc.php answers the XML-RPC methods
of Core.Models.IThemeManagerWorker, coolthemes/upload.php stores a file that WebClient.UploadFile sends, and a GET
of a held file's URL answers its bytes.
"""
import email.parser
import io
import sys
import threading
import zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, quote, unquote, urlsplit
from xmlrpc.server import SimpleXMLRPCDispatcher

FILETYPES = ("themes", "categories", "installer")
files = {}  # path on the portal -> bytes
categories = {}  # ID -> struct
themes = {}
installers = []  # URLs of the uploaded installers, oldest first
lock = threading.Lock()


def add(store):
    def add_new(item):
        with lock:
            if item["ID"] in store:
                return False
            store[item["ID"]] = item
            return True
    return add_new


def get(store):
    def get_one(id):
        if id not in store:
            raise LookupError("no item with ID %d" % id)
        return store[id]
    return get_one


def hashes(store):
    return [{k: v for k, v in item.items() if k in ("ID", "Hash")} for item in store.values()]


def archive(ids):
    buffer = io.BytesIO()
    with zipfile.ZipFile(buffer, "w") as z:
        for id in ids:
            path = unquote(urlsplit(themes.get(id, {}).get("UrlFile", "")).path)
            if path in files:
                z.writestr(path.rsplit("/", 1)[-1], files[path])
    return buffer.getvalue()


dispatcher = SimpleXMLRPCDispatcher(allow_none=False, use_builtin_types=True)
for name, function in {
    "GetLatestVersion": lambda: version,
    "GetInstallerPath": lambda: installers[-1] if installers else "",
    "AddNewCategory": add(categories),
    "AddNewTheme": add(themes),
    "GetCategory": get(categories),
    "GetTheme": get(themes),
    "GetCategories": lambda ids: [categories[id] for id in ids if id in categories],
    "GetThemes": lambda ids: [themes[id] for id in ids if id in themes],
    "GetAllCategories": lambda: list(categories.values()),
    "GetLastCategoryID": lambda: max(categories, default=0),
    "GetLastThemID": lambda: max(themes, default=0),
    "GetCategoriesHashes": lambda: hashes(categories),
    "GetThemesHashes": lambda: hashes(themes),
    "GetArchivThemes": archive,
}.items():
    dispatcher.register_function(function, name)


class Portal(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, format, *args):
        pass

    def reply(self, code, body, content_type="text/plain"):
        self.send_response(code)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        body = files.get(unquote(urlsplit(self.path).path))
        if body is None:
            self.reply(404, b"not found")
        else:
            self.reply(200, body, "application/octet-stream")

    def do_POST(self):
        url = urlsplit(self.path)
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if url.path.endswith("/xmlrpc.php"):
            self.reply(200, dispatcher._marshaled_dispatch(body), "text/xml")
        elif url.path.endswith("/upload.php"):
            self.reply(200, self.upload(url, body).encode())
        else:
            self.reply(404, b"not found")

    def upload(self, url, body):
        query = parse_qs(url.query)
        filetype, filename = query.get("filetype", [""])[0], query.get("filename", [""])[0]
        head = b"Content-Type: " + self.headers.get("Content-Type", "").encode() + b"\r\n\r\n"
        message = email.parser.BytesParser().parsebytes(head + body)
        parts = [p for p in message.get_payload() if p.get_filename()] if message.is_multipart() else []
        if filetype not in FILETYPES or not filename or not parts:
            return "fail"
        path = "/coolthemes/%s/%s" % (filetype, filename)
        link = "http://%s%s" % (url.netloc or self.headers["Host"], quote(path))
        with lock:
            files[path] = parts[0].get_payload(decode=True)
            if filetype == "installer":
                installers.append(link)
        return link


if __name__ == "__main__":
    version = float(sys.argv[2])
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Portal).serve_forever()
