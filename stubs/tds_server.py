#!/usr/bin/env python3
"""Stand-in for an MS SQL Server, for tests and tries of "Add Server" here.

Not a database: it answers only what SqlConnection.Open() needs of the TDS
protocol. PRELOGIN gets a reply that says encryption is not supported, so the
LOGIN7 packet comes in clear; its user and password are checked against the
ones this stand-in is started with: LOGINACK and DONE when they match, ERROR
18456 ("Login failed for user '...'") and DONE when they do not.

    python3 stubs/tds_server.py --port 14330 --user sa --password secret
"""
import argparse
import socketserver
import struct

PRELOGIN, LOGIN7, REPLY = 0x12, 0x10, 0x04


def read_packet(sock):
    """Reads one TDS message (one or more packets); returns (type, body)."""
    kind, body = None, b""
    while True:
        header = recv_exact(sock, 8)
        if header is None:
            return None, None
        kind, status, length = header[0], header[1], struct.unpack(">H", header[2:4])[0]
        body += recv_exact(sock, length - 8) or b""
        if status & 0x01:
            return kind, body


def recv_exact(sock, n):
    data = b""
    while len(data) < n:
        chunk = sock.recv(n - len(data))
        if not chunk:
            return None
        data += chunk
    return data


def send_packet(sock, kind, body):
    sock.sendall(struct.pack(">BBHHBB", kind, 0x01, len(body) + 8, 0, 1, 0) + body)


def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def prelogin_reply():
    options = [(0x00, bytes([15, 0, 0x07, 0xD0, 0, 0])),  # VERSION
               (0x01, bytes([0x02])),                      # ENCRYPTION: not supported
               (0x02, bytes([0]))]                         # INSTOPT
    offset = len(options) * 5 + 1
    head, data = b"", b""
    for token, value in options:
        head += struct.pack(">BHH", token, offset + len(data), len(value))
        data += value
    return head + b"\xff" + data


def login7_field(body, position):
    offset, length = struct.unpack("<HH", body[position:position + 4])
    return body[offset:offset + length * 2]


def unscramble(data):
    return bytes((((b ^ 0xA5) & 0x0F) << 4) | ((b ^ 0xA5) >> 4) for b in data)


def done(status):
    return struct.pack("<BHHQ", 0xFD, status, 0, 0)


def login_reply(user, password, args):
    if user == args.user and password == args.password:
        ack = struct.pack("<B", 1) + bytes([0x74, 0, 0, 0x04]) + b_varchar("stub") + bytes([15, 0, 0, 0])
        return struct.pack("<BH", 0xAD, len(ack)) + ack + done(0x00)
    text = "Login failed for user '%s'." % user
    error = (struct.pack("<iBB", 18456, 1, 14) + struct.pack("<H", len(text)) + text.encode("utf-16-le")
             + b_varchar("stub") + b_varchar("") + struct.pack("<i", 1))
    return struct.pack("<BH", 0xAA, len(error)) + error + done(0x02)


def serve(args):
    class Handler(socketserver.BaseRequestHandler):
        def handle(self):
            while True:
                kind, body = read_packet(self.request)
                if kind == PRELOGIN:
                    send_packet(self.request, REPLY, prelogin_reply())
                elif kind == LOGIN7:
                    user = login7_field(body, 40).decode("utf-16-le")
                    password = unscramble(login7_field(body, 44)).decode("utf-16-le")
                    send_packet(self.request, REPLY, login_reply(user, password, args))
                else:
                    return

    socketserver.ThreadingTCPServer.allow_reuse_address = True
    with socketserver.ThreadingTCPServer(("127.0.0.1", args.port), Handler) as server:
        server.serve_forever()


if __name__ == "__main__":
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--user", required=True)
    parser.add_argument("--password", required=True)
    serve(parser.parse_args())
