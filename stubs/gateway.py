#!/usr/bin/env python3
"""Stand-in for the SMS gateway: listens on 127.0.0.1:8085 (the port of App.config's URL),
prints the number and text of each request's query and answers with a running message id."""
import itertools
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit

ids = itertools.count(1)

class Gateway(BaseHTTPRequestHandler):
    def do_POST(self):
        query = parse_qs(urlsplit(self.path).query)
        reply = str(next(ids))
        print("id", reply, "to", query.get("to", [""])[0], "text", query.get("text", [""])[0], flush=True)
        self.send_response(200)
        self.end_headers()
        self.wfile.write(reply.encode())

HTTPServer(("127.0.0.1", 8085), Gateway).serve_forever()
