#!/usr/bin/env python3
"""Stand-in for SQL Server, for machines that can't run it: speaks enough TDS for Mono's
System.Data.SqlClient (prelogin, login, SQL batches) and runs the SQL on an in-memory SQLite database.
Usage: python3 stubs/sqlserver.py FILE.sql...  loads the files, then listens on 127.0.0.1:1433."""
import re
import socketserver
import sqlite3
import struct
import sys
import threading

db = sqlite3.connect(':memory:', check_same_thread=False)
for name in sys.argv[1:]:
    with open(name, encoding='utf-8') as f:
        db.executescript(f.read())
lock = threading.Lock()


def split(sql):
    """The statements of a batch: a new one before each select outside string literals and parentheses."""
    parts, start, depth, quoted = [], 0, 0, False
    for m in re.finditer(r"'|\(|\)|\bselect\b", sql, re.I):
        token = m.group()
        if token == "'":
            quoted = not quoted
        elif quoted:
            continue
        elif token in '()':
            depth += 1 if token == '(' else -1
        elif depth == 0:
            parts.append(sql[start:m.start()])
            start = m.start()
    parts.append(sql[start:])
    return [re.sub(r'\bisnull\(', 'ifnull(', p, flags=re.I) for p in parts if p.strip()] or ['']


def text(value, width):
    data = value.encode('utf-16-le')
    return struct.pack('<B' if width == 1 else '<H', len(data) // 2) + data


def done(status, count=0):
    return struct.pack('<BHHQ', 0xFD, status, 0, count)


def result(names, rows):
    """COLMETADATA and a ROW for each row: INTN where every value is an integer or NULL, else NVARCHAR."""
    ints = [all(row[i] is None or type(row[i]) is int for row in rows) for i in range(len(names))]
    out = struct.pack('<BH', 0x81, len(names))
    for name, isint in zip(names, ints):
        out += struct.pack('<IH', 0, 1) + (b'\x26\x04' if isint else b'\xe7\x40\x1f\x09\x04\xd0\x00\x34')
        out += text(name, 1)
    for row in rows:
        out += b'\xd1'
        for value, isint in zip(row, ints):
            if isint:
                out += b'\x00' if value is None else struct.pack('<Bi', 4, value)
            else:
                data = str(value).encode('utf-16-le')
                out += b'\xff\xff' if value is None else struct.pack('<H', len(data)) + data
    return out


def batch(sql):
    statements = split(sql)
    out = b''
    with lock:
        try:
            for i, statement in enumerate(statements):
                cursor = db.execute(statement)
                rows = cursor.fetchall()
                if cursor.description:
                    out += result([d[0] for d in cursor.description], rows)
                out += done(0x10 | (i < len(statements) - 1), len(rows))
        except sqlite3.Error as e:
            error = struct.pack('<IBB', 50000, 1, 16) + text(str(e), 2) + text('', 1) + text('', 1) + struct.pack('<I', 1)
            return struct.pack('<BH', 0xAA, len(error)) + error + done(0x02)
    return out


PRELOGIN = bytes([0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2, 0, 0])
LOGINACK = bytes([1, 0x74, 0, 0, 4]) + text('sqlserver.py', 1) + bytes([16, 0, 0, 0])


class Connection(socketserver.BaseRequestHandler):
    def handle(self):
        stream = self.request.makefile('rb')
        while True:
            kind, message = None, b''
            while True:
                head = stream.read(8)
                if len(head) < 8:
                    return
                kind, status, length = struct.unpack('>BBH', head[:4])
                message += stream.read(length - 8)
                if status & 1:
                    break
            if kind == 0x12:
                self.send(PRELOGIN)
            elif kind == 0x10:
                self.send(struct.pack('<BH', 0xAD, len(LOGINACK)) + LOGINACK + done(0))
            elif kind == 0x01:
                self.send(batch(message[struct.unpack('<I', message[:4])[0]:].decode('utf-16-le')))

    def send(self, data):
        for number, i in enumerate(range(0, len(data), 4088)):
            chunk = data[i:i + 4088]
            last = i + 4088 >= len(data)
            self.request.sendall(struct.pack('>BBHHBB', 4, last, len(chunk) + 8, 0, number + 1, 0) + chunk)


socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer(('127.0.0.1', 1433), Connection).serve_forever()
