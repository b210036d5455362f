#!/usr/bin/env python3
"""stubs/Ftp: the FTP servers the suite talks to, on 127.0.0.1:21 (the programs set no port), by
Debian's python3-pyftpdlib: the IBM 4690 store controllers (one login per store, its home folder
holding the controller's files) and the upload hosts. Each login of users.json gets the folder of
its name under ROOT.

Usage: server.py ROOT [PORT]
"""
import json, os, sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

root = sys.argv[1]
port = int(sys.argv[2]) if len(sys.argv) > 2 else 21
authorizer = DummyAuthorizer()
for user in json.load(open(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'users.json'))):
    home = os.path.join(root, user['user'])
    os.makedirs(home, exist_ok=True)
    authorizer.add_user(user['user'], user['password'], home, perm='elradfmwMT')
handler = FTPHandler
handler.authorizer = authorizer
handler.passive_ports = range(60000, 60100)
FTPServer(('127.0.0.1', port), handler).serve_forever()
