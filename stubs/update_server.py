#!/usr/bin/env python3
"""Stand-in for BradeRel's update servers (AUV, PDS, DWS) and its log server (LF).

Usage: python3 stubs/update_server.py FOLDER PORT
Serves FOLDER over HTTP on 127.0.0.1:PORT. GET returns the file under FOLDER, or 404.
POST ?HTTPID=..&FN=..&ID=..&SF=.. (any path) stores the posted bytes as FOLDER/SF/FN, the
backslashes of SF taken as folders, and answers 200.
"""
import os
import sys
from http.server import HTTPServer, SimpleHTTPRequestHandler
from urllib.parse import parse_qs, urlsplit


class Handler(SimpleHTTPRequestHandler):
    def do_POST(self):
        query = parse_qs(urlsplit(self.path).query)
        folder = os.path.join(self.directory, *query["SF"][0].replace("\\", "/").split("/"))
        os.makedirs(folder, exist_ok=True)
        with open(os.path.join(folder, query["FN"][0]), "wb") as f:
            f.write(self.rfile.read(int(self.headers.get("Content-Length", 0))))
        self.send_response(200)
        self.end_headers()


if __name__ == "__main__":
    folder, port = sys.argv[1], int(sys.argv[2])
    HTTPServer(("127.0.0.1", port), lambda *a: Handler(*a, directory=folder)).serve_forever()
