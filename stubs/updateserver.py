#!/usr/bin/env python3
"""Stand-in for the Web+ update server (http://mi.updates.example:8080/webplus/), which can't be had here.

Usage: updateserver.py PORT DATAFILE. It listens on 127.0.0.1 only; the updater reaches it through
http_proxy=http://127.0.0.1:PORT, so requests arrive in proxy form. It answers MIBRequester's four
queries below /webplus/ from the versions in DATAFILE (JSON), checking the headers U, ST and SH as
MIBRequester.addMIBHeaders makes them, and serves the files of DATAFILE's "files" folder below /files/,
with their Content-Length unless DATAFILE has "lengths": false (then the closed connection ends them).
"""
import hashlib, json, os, re, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit

DATA = json.load(open(sys.argv[2], encoding="utf-8"))
FILES = os.path.join(os.path.dirname(os.path.abspath(sys.argv[2])), DATA["files"])


def hexsha(s):
    return hashlib.sha256(s.encode("ascii")).hexdigest()


def version(v):
    return {k: v[k] for k in ("idsystemversion", "idsystem", "majorversion", "minorversion", "release", "releasedate")}


def answer(path, headers):
    """The JSON for a query path below /webplus/, with rc 1 for a bad signature, 2 for no such version."""
    if headers.get("U") != DATA["login"] or \
            headers.get("SH") != hexsha(hexsha(DATA["password"]) + hexsha(headers.get("ST", ""))):
        return {"rc": 1, "items": []}
    versions = DATA["versions"]
    if path == "system/version/latest/2":
        found = max(versions, key=lambda v: (v["majorversion"], v["minorversion"]), default=None)
        return {"rc": 0, "items": [version(found)]} if found else {"rc": 2, "items": []}
    m = re.fullmatch(r"system/version/id/2/(\d+)/(\d+)/0", path)
    if m:
        found = [v for v in versions if (v["majorversion"], v["minorversion"]) == (int(m[1]), int(m[2]))]
        return {"rc": 0, "items": [version(found[0])]} if found else {"rc": 2, "items": []}
    m = re.fullmatch(r"system/version/(urls/)?2/([^/]+)", path)
    if m:
        found = [v for v in versions if v["idsystemversion"] == m[2]]
        if not found:
            return {"rc": 2, "items": []}
        if m[1]:
            return {"rc": 0, "items": [{"idsystemurl": i + 1, "url": u} for i, u in enumerate(found[0]["urls"])]}
        return {"rc": 0, "items": [{"idsystemversionchange": i + 1, "description": d}
                                   for i, d in enumerate(found[0]["changes"])]}
    return None


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        path = re.sub("/+", "/", urlsplit(self.path).path)
        body, kind = None, "application/json"
        if path.startswith("/webplus/"):
            result = answer(path[len("/webplus/"):], self.headers)
            body = json.dumps(result).encode("utf-8") if result is not None else None
        elif path.startswith("/files/"):
            name = os.path.join(FILES, os.path.basename(path))
            if os.path.isfile(name):
                body, kind = open(name, "rb").read(), "application/octet-stream"
        if body is None:
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header("Content-Type", kind)
        if kind == "application/json" or DATA.get("lengths", True):
            self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
