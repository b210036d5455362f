#!/usr/bin/env python3
"""stubs/ReclaimFlagServer: a stand-in for the reclaim-flag web service that ReclaimFlag (014) calls.

GET /reclaimflags/{facility}/{dataVer} answers {"DataVer":n,"Items":[{"da":..,"oc":"..","rf":".."}]}:
the changes of that facility with a version above dataVer, read from a data file of versioned changes,
a JSON list of {"ver":1,"facility":"001","da":512,"oc":"1234","rf":"Y"}; DataVer is the newest version
sent (or dataVer when nothing is newer). The file is read on every request.

Usage: server.py DATAFILE [PORT]   (port 8014 by default, on 127.0.0.1)
"""
import json, os, sys
from http.server import BaseHTTPRequestHandler, HTTPServer

DATA = sys.argv[1]
PORT = int(sys.argv[2]) if len(sys.argv) > 2 else 8014


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        parts = self.path.strip('/').split('/')
        if len(parts) != 3 or parts[0] != 'reclaimflags' or not parts[2].isdigit():
            self.send_error(404)
            return
        facility, since = parts[1], int(parts[2])
        changes = json.load(open(DATA)) if os.path.exists(DATA) else []
        newer = sorted((c for c in changes if c['facility'] == facility and c['ver'] > since), key=lambda c: c['ver'])
        body = json.dumps({
            'DataVer': max([since] + [c['ver'] for c in newer]),
            'Items': [{'da': c['da'], 'oc': c['oc'], 'rf': c['rf']} for c in newer],
        }).encode()
        self.send_response(200)
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(('127.0.0.1', PORT), Handler).serve_forever()
