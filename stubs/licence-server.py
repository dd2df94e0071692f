#!/usr/bin/env python3
"""Stand-in for the vendor's licence server at updates.example; not the vendor's server.

It is reached as the HTTP proxy (http_proxy=http://127.0.0.1:8080), so that the library's own
http://updates.example/... requests arrive here unchanged. It always refuses: a GET (the IsConnect
probe) gets 200 and an empty body; a POST with DoType=UserInfo gets "2,,<the Ver it was sent>"
(trial over, no code, no newer version); one with DoType=reg gets "OK" (the request is noted; no
code is ever sent). It prints the fields of each request.
Usage: python3 stubs/licence-server.py [port]   (8080 by default)
"""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs


class Handler(BaseHTTPRequestHandler):
    def answer(self, text):
        body = text.encode()
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        print("GET", self.path, flush=True)
        self.answer("")

    def do_POST(self):
        data = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode()
        fields = {name: values[0] for name, values in parse_qs(data).items()}
        print("POST", self.path, fields, flush=True)
        self.answer("OK" if fields.get("DoType") == "reg" else "2,," + fields.get("Ver", ""))


HTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8080), Handler).serve_forever()
