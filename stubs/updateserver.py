#!/usr/bin/env python3
"""Stand-in for the vendor's update server, http://updates.example/downloads/, which cannot be had
here. It serves versions.xml and the files that versions.xml names from FOLDER, as an HTTP proxy on
127.0.0.1:PORT (default 8080): a program started with http_proxy=http://127.0.0.1:PORT asks it for
http://updates.example/downloads/NAME and gets FOLDER/NAME. Any other address answers 404.

Usage: python3 stubs/updateserver.py FOLDER [PORT]
"""
import http.server
import os
import sys
import urllib.parse

FOLDER = sys.argv[1]
PORT = int(sys.argv[2]) if len(sys.argv) > 2 else 8080
PREFIX = "/downloads/"


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        name = urllib.parse.unquote(url.path[len(PREFIX):]) if url.path.startswith(PREFIX) else ""
        path = os.path.join(FOLDER, name)
        if url.hostname != "updates.example" or not name or "/" in name or not os.path.isfile(path):
            self.send_error(404)
            return
        with open(path, "rb") as f:
            data = f.read()
        self.send_response(200)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


http.server.ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
