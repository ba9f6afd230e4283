#!/usr/bin/env python3
"""A stand-in for Amazon SimpleDB, which can't be reached from these machines.

A small HTTP server on 127.0.0.1 that answers the query API as AWSManager calls it: GET requests,
Version 2009-04-15, checked with signature version 2, for ListDomains, PutAttributes and Select.
The domains are named at start and the data lives in memory. Point the library at it with the
proxy setting HTTP_PROXY=http://127.0.0.1:PORT.
"""
import argparse
import base64
import hashlib
import hmac
import operator
import re
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qsl, quote, urlsplit
from xml.sax.saxutils import escape

NAMESPACE = 'http://sdb.amazonaws.com/doc/2009-04-15/'
SELECT = re.compile(
    r"\s*select\s+(?P<output>\*|[\w.-]+(?:\s*,\s*[\w.-]+)*)\s+from\s+`?(?P<domain>[\w.-]+)`?"
    r"(?:\s+where\s+(?P<where>.+?))?"
    r"(?:\s+order\s+by\s+(?P<order>[\w.-]+)(?:\s+(?P<direction>asc|desc))?)?"
    r"(?:\s+limit\s+(?P<limit>\d+))?\s*", re.I | re.S)
COMPARISON = re.compile(r"([\w.-]+)\s*(!=|<=|>=|=|<|>)\s*'((?:[^']|'')*)'(?:\s+and\s+|\s*$)", re.I)
OPERATORS = {'=': operator.eq, '!=': operator.ne, '<': operator.lt, '<=': operator.le,
             '>': operator.gt, '>=': operator.ge}


class SimpleDBError(Exception):
    def __init__(self, status, code, message):
        super().__init__(message)
        self.status = status
        self.code = code


def encode(text):
    return quote(text, safe='-_.~')


def signature(secret_key, host, path, params):
    names = sorted((name for name in params if name != 'Signature'), key=lambda name: name.encode())
    query = '&'.join(encode(name) + '=' + encode(params[name]) for name in names)
    text = 'GET\n' + host.lower() + '\n' + path + '\n' + query
    digest = hmac.new(secret_key.encode(), text.encode(), hashlib.sha1).digest()
    return base64.b64encode(digest).decode()


def invalid_query(expression):
    return SimpleDBError(400, 'InvalidQueryExpression', 'The expression %s is not valid.' % expression)


def element(name, content):
    return '<%s>%s</%s>' % (name, content, name)


class SimpleDB:
    def __init__(self, access_key, secret_key, domains):
        self.access_key = access_key
        self.secret_key = secret_key
        # domain name -> item name -> attribute name -> list of values
        self.domains = {name: {} for name in domains}

    def answer(self, host, path, params):
        expected = signature(self.secret_key, host, path, params)
        if params.get('AWSAccessKeyId') != self.access_key or not hmac.compare_digest(
                params.get('Signature', ''), expected):
            raise SimpleDBError(403, 'SignatureDoesNotMatch', 'The request signature does not match.')
        action = params.get('Action')
        if action == 'ListDomains':
            return element('ListDomainsResult', ''.join(element('DomainName', escape(name)) for name in self.domains))
        if action == 'PutAttributes':
            self.put_attributes(params)
            return ''
        if action == 'Select':
            return element('SelectResult', self.select(params.get('SelectExpression', '')))
        raise SimpleDBError(400, 'InvalidAction', 'The action %s is not valid.' % action)

    def domain(self, name):
        if name not in self.domains:
            raise SimpleDBError(400, 'NoSuchDomain', 'The domain %s does not exist.' % name)
        return self.domains[name]

    def put_attributes(self, params):
        item = self.domain(params.get('DomainName')).setdefault(params['ItemName'], {})
        for key in params:
            number = re.fullmatch(r'Attribute\.(\d+)\.Name', key)
            if number:
                prefix = 'Attribute.%s.' % number.group(1)
                values = item.setdefault(params[key], [])
                if params.get(prefix + 'Replace', '').lower() == 'true':
                    values.clear()
                if params[prefix + 'Value'] not in values:
                    values.append(params[prefix + 'Value'])

    def select(self, expression):
        query = SELECT.fullmatch(expression)
        if not query:
            raise invalid_query(expression)
        conditions = []
        where = query.group('where') or ''
        position = 0
        while position < len(where):
            comparison = COMPARISON.match(where, position)
            if not comparison:
                raise invalid_query(expression)
            conditions.append((comparison.group(1), OPERATORS[comparison.group(2)],
                               comparison.group(3).replace("''", "'")))
            position = comparison.end()

        items = self.domain(query.group('domain'))
        names = [name for name, attributes in items.items()
                 if all(any(compare(value, wanted) for value in attributes.get(attribute, []))
                        for attribute, compare, wanted in conditions)]
        if query.group('order'):
            names.sort(key=lambda name: min(items[name].get(query.group('order'), [''])),
                       reverse=(query.group('direction') or '').lower() == 'desc')
        if query.group('limit'):
            names = names[:int(query.group('limit'))]

        output = query.group('output')
        output_names = None if output == '*' else [name.strip() for name in output.split(',')]
        result = ''
        for name in names:
            attributes = ''.join(
                element('Attribute', element('Name', escape(attribute)) + element('Value', escape(value)))
                for attribute, values in items[name].items() if output_names is None or attribute in output_names
                for value in values)
            result += element('Item', element('Name', escape(name)) + attributes)
        return result


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        params = dict(parse_qsl(url.query, keep_blank_values=True))
        try:
            try:
                result = self.server.simpledb.answer(self.headers.get('Host', ''), url.path or '/', params)
            except KeyError as missing:
                raise SimpleDBError(400, 'MissingParameter', 'The parameter %s is missing.' % missing)
            action = params['Action']
            body = '<%sResponse xmlns="%s">%s</%sResponse>' % (action, NAMESPACE, result, action)
            status = 200
        except SimpleDBError as error:
            status = error.status
            body = element('Response', element('Errors', element('Error', element('Code', error.code) +
                                                                 element('Message', escape(str(error))))))
        data = ('<?xml version="1.0"?>\n' + body).encode()
        self.send_response(status)
        self.send_header('Content-Type', 'text/xml')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, format, *args):
        pass


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument('--port', type=int, default=8080)
    parser.add_argument('--access-key', default='YOUR_ACCESS_KEY_ID')
    parser.add_argument('--secret-key', default='YOUR_SECRET_ACCESS_KEY')
    parser.add_argument('--domain', action='append', default=[])
    args = parser.parse_args()
    server = HTTPServer(('127.0.0.1', args.port), Handler)
    server.simpledb = SimpleDB(args.access_key, args.secret_key, args.domain)
    print('SimpleDB stand-in listening on 127.0.0.1:%d' % server.server_port, flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
