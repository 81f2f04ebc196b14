#!/usr/bin/env python3
"""Stand-in for SQL Server, which can't be had here: it speaks as much TDS as Mono's SqlClient needs
(PRELOGIN, LOGIN7 with any login, SQL batches, RPC calls of sp_executesql) and runs the SQL it gets
on an in-memory SQLite database loaded from the scripts named on its command line. Each row comes
back with every column as nvarchar, NULL as NULL; an error of SQLite comes back as an ERROR token.
Usage: python3 stubs/sqlserver.py PORT SCRIPT.sql...
"""
import socketserver
import sqlite3
import struct
import sys
import threading

COLLATION = b"\x09\x04\xd0\x00\x34"
PRELOGIN = struct.pack(">BHHBHHB", 0, 11, 6, 1, 17, 1, 0xFF) + b"\x0f\x00\x07\xd0\x00\x00\x02"
db = sqlite3.connect(":memory:", check_same_thread=False, isolation_level=None)
lock = threading.Lock()


def token(kind, body):
    return struct.pack("<BH", kind, len(body)) + body


def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def done(kind, status, count=0):
    return struct.pack("<BHHQ", kind, status, 0, count)


LOGIN = (token(0xE3, b"\x07\x05" + COLLATION + b"\x00")
         + token(0xAD, b"\x01\x74\x00\x00\x04" + b_varchar("stand-in") + b"\x01\x00\x00\x00")
         + done(0xFD, 0))


def rpc(data):
    """The statement and the named parameters of an sp_executesql call."""
    pos = struct.unpack_from("<I", data)[0]
    length = struct.unpack_from("<H", data, pos)[0]
    pos += (4 if length == 0xFFFF else 2 + 2 * length) + 2
    params = []
    while pos < len(data):
        length = data[pos]
        name = data[pos + 1:pos + 1 + 2 * length].decode("utf-16-le")
        pos += 2 + 2 * length
        kind, size = struct.unpack_from("<BH", data, pos)
        if kind != 0xE7:
            raise sqlite3.NotSupportedError("parameter type 0x%02X" % kind)
        pos += 8
        if size == 0xFFFF:
            value = None if data[pos:pos + 8] == b"\xff" * 8 else b""
            pos += 8
            while value is not None:
                chunk = struct.unpack_from("<I", data, pos)[0]
                value += data[pos + 4:pos + 4 + chunk]
                pos += 4 + chunk
                if not chunk:
                    break
        else:
            length = struct.unpack_from("<H", data, pos)[0]
            value = None if length == 0xFFFF else data[pos + 2:pos + 2 + length]
            pos += 2 + (0 if value is None else length)
        params.append((name, None if value is None else value.decode("utf-16-le")))
    return params[0][1], {name[1:]: value for name, value in params[2:]}


def nvarchar(value):
    if value is None:
        return b"\xff\xff"
    data = str(value).encode("utf-16-le")
    return struct.pack("<H", len(data)) + data


def run(kind, data):
    final = 0xFD if kind == 0x01 else 0xFE
    try:
        if kind == 0x01:
            sql, args = data[struct.unpack_from("<I", data)[0]:].decode("utf-16-le"), {}
        else:
            sql, args = rpc(data)
        with lock:
            cursor = db.execute(sql, args)
            rows = cursor.fetchall()
    except sqlite3.Error as error:
        message = str(error)
        return token(0xAA, struct.pack("<iBBH", 50000, 1, 16, len(message)) + message.encode("utf-16-le")
                     + b_varchar("") + b_varchar("") + struct.pack("<i", 1)) + done(final, 2)
    if not cursor.description:
        return done(final, 0x10, max(cursor.rowcount, 0))
    answer = b"\x81" + struct.pack("<H", len(cursor.description))
    for column in cursor.description:
        answer += struct.pack("<IHBH", 0, 1, 0xE7, 8000) + COLLATION + b_varchar(column[0])
    for row in rows:
        answer += b"\xd1" + b"".join(nvarchar(value) for value in row)
    return answer + done(final, 0x10, len(rows))


class Session(socketserver.StreamRequestHandler):
    def receive(self):
        data = b""
        while True:
            header = self.rfile.read(8)
            if len(header) < 8:
                return None, None
            kind, status, length = struct.unpack(">BBH", header[:4])
            data += self.rfile.read(length - 8)
            if status & 1:
                return kind, data

    def send(self, data):
        for start in range(0, len(data), 4088):
            part = data[start:start + 4088]
            last = start + 4088 >= len(data)
            self.wfile.write(struct.pack(">BBHHBB", 4, last, len(part) + 8, 0, 1, 0) + part)

    def handle(self):
        while True:
            kind, data = self.receive()
            if kind is None:
                return
            if kind == 0x12:
                self.send(PRELOGIN)
            elif kind == 0x10:
                self.send(LOGIN)
            elif kind in (0x01, 0x03):
                self.send(run(kind, data))


if __name__ == "__main__":
    for path in sys.argv[2:]:
        with open(path, encoding="utf-8") as script:
            db.executescript(script.read())
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    socketserver.ThreadingTCPServer(("127.0.0.1", int(sys.argv[1])), Session).serve_forever()
