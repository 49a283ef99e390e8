#!/usr/bin/env python3
"""Stand-in for the vendor's update server, https://updates.example/downloads/, which cannot be had
here. It serves versions.xml and the files that versions.xml names from FOLDER, as an HTTP proxy on
127.0.0.1:PORT (default 8080): a program started with http_proxy=http://127.0.0.1:PORT asks it to
CONNECT to updates.example:443, and inside that tunnel, over TLS with the certificate CERT and its
key KEY, a GET of https://updates.example/downloads/NAME gets FOLDER/NAME. Any other address, and a
plain http request, answers 404.

Usage: python3 stubs/updateserver.py FOLDER PORT CERT KEY
"""
import http.server
import os
import ssl
import sys
import urllib.parse

FOLDER = sys.argv[1]
PORT = int(sys.argv[2])
TLS = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
TLS.load_cert_chain(sys.argv[3], sys.argv[4])
PREFIX = "/downloads/"


class Handler(http.server.BaseHTTPRequestHandler):
    tunnel = None

    def do_CONNECT(self):
        if self.path != "updates.example:443":
            self.send_error(404)
            return
        self.send_response(200)
        self.end_headers()
        self.wfile.flush()
        # From here the client speaks TLS to updates.example: the requests that follow are read
        # from the encrypted stream.
        self.connection = TLS.wrap_socket(self.connection, server_side=True)
        self.rfile = self.connection.makefile("rb")
        self.wfile = self.connection.makefile("wb")
        self.tunnel = "updates.example"
        self.close_connection = False

    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        name = urllib.parse.unquote(url.path[len(PREFIX):]) if url.path.startswith(PREFIX) else ""
        path = os.path.join(FOLDER, name)
        if self.tunnel != "updates.example" or not name or "/" in name or not os.path.isfile(path):
            self.send_error(404)
            return
        with open(path, "rb") as f:
            data = f.read()
        self.send_response(200)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)
        self.wfile.flush()


http.server.ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
