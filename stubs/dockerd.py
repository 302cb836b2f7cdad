#!/usr/bin/env python3
"""Stand-in for the Docker engine, on 127.0.0.1:PORT: runs no containers, but points each one at
the Debian server that .ci/run starts on the image's ports (MongoDB, Elasticsearch: placeholders)."""
import itertools, json, re, struct, subprocess, sys
from http.server import BaseHTTPRequestHandler, HTTPServer

containers, execs, ids = {}, {}, itertools.count(1)
# Values reach SQL as psql variables, never pasted into the text.
POSTGRES_SQL = b"""ALTER ROLE :"user" WITH LOGIN SUPERUSER PASSWORD :'password';
DROP DATABASE IF EXISTS :"db" WITH (FORCE);
CREATE DATABASE :"db" OWNER :"user";
"""


def run(*args, stdin=b''):
    result = subprocess.run(args, input=stdin, capture_output=True)
    if result.returncode:
        raise RuntimeError(result.stderr.decode())


def provision(image, env):
    """Gives the server what a new container of the image holds; returns the image's log."""
    if image == 'postgres':
        variables = (f'-v{name}={env["POSTGRES_" + name.upper()]}' for name in ('user', 'password', 'db'))
        run('runuser', '-u', 'postgres', '--', 'psql', '-Xqv', 'ON_ERROR_STOP=1', *variables, stdin=POSTGRES_SQL)
    if image == 'rabbitmq':
        user = env['RABBITMQ_DEFAULT_USER']
        subprocess.run(['rabbitmqctl', 'delete_user', user], capture_output=True)  # absent on a first run
        run('rabbitmqctl', 'add_user', user, env['RABBITMQ_DEFAULT_PASS'])
        run('rabbitmqctl', 'set_permissions', '-p', '/', user, '.*', '.*', '.*')
        run('rabbitmqctl', 'set_user_tags', user, 'administrator')  # the management API needs it
        return 'Server startup complete\n'
    if image == 'mongo':
        return 'Waiting for connections\n' * 2
    return '{"type": "server", "message": "started"}\n' if image == 'elasticsearch' else ''


def frame(stream, data):
    return struct.pack('>BxxxI', stream, len(data)) + data if data else b''


class Engine(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def reply(self, status, body=b'', content_type='application/json', headers=()):
        data = body if isinstance(body, bytes) else json.dumps(body).encode()
        self.send_response(status)
        for header in (('Content-Type', content_type), *headers):
            self.send_header(*header)
        if not headers:
            self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def route(self):
        body = json.loads(self.rfile.read(int(self.headers.get('Content-Length') or 0)) or 'null')
        key = self.command + ' ' + re.sub(r'^/v[\d.]+', '', self.path.split('?')[0])
        if key in ('GET /_ping', 'GET /version', 'GET /info') or re.fullmatch(r'GET /images/.+/json', key):
            return self.reply(200, {})
        if key == 'POST /containers/create':
            cid = f'{next(ids):064x}'
            ports = {p: [{'HostPort': p.split('/')[0]}] for p in body['HostConfig'].get('PortBindings') or {}}
            containers[cid] = {'Id': cid, 'Config': body, 'NetworkSettings': {'Ports': ports}}
            return self.reply(201, {'Id': cid})
        m = re.fullmatch(r'(\w+) /(containers|exec)/(\w+)(?:/(\w+))?', key)
        found = m and (containers if m[2] == 'containers' else execs).get(m[3])
        action = found and m[4]
        if action == 'json':
            return self.reply(200, found)
        if action == 'start' and 'Config' in found:
            env = dict(e.split('=', 1) for e in found['Config'].get('Env') or [])
            found['Log'] = provision(found['Config']['Image'].split('/')[-1].split(':')[0], env)
            found['State'] = {'Status': 'running'}
            return self.reply(204)
        if action == 'exec':
            execs[eid := f'{next(ids):064x}'] = {'Cmd': body['Cmd']}
            return self.reply(201, {'Id': eid})
        if action == 'start':
            result = subprocess.run(found['Cmd'], capture_output=True)
            found['ExitCode'] = result.returncode
            return self.reply(101, frame(1, result.stdout) + frame(2, result.stderr), 'application/vnd.docker.raw-stream',
                              (('Connection', 'Upgrade'), ('Upgrade', 'tcp')))
        if action == 'logs':
            data = frame(1, found.get('Log', '').encode())
            chunk = f'{len(data):x}\r\n'.encode() + data + b'\r\n' if data else b''
            return self.reply(200, chunk + b'0\r\n\r\n', 'application/vnd.docker.multiplexed-stream', (('Transfer-Encoding', 'chunked'),))
        if found and self.command == 'DELETE' and action is None:
            del containers[m[3]]
            return self.reply(204)
        self.reply(404, {'message': 'not served: ' + key})

    def do(self):
        try:
            self.route()
        except Exception as error:
            self.reply(500, {'message': str(error)})
        self.close_connection = True  # one request a connection; an upgraded stream ends at EOF

    do_GET = do_POST = do_DELETE = do


# One request at a time: containers of one image share a server, so their set-ups must not overlap.
HTTPServer(('127.0.0.1', int(sys.argv[1])), Engine).serve_forever()
